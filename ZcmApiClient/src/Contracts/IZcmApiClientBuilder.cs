/*
 * Factory contract for creating IZcmApiClient instances.
 */
namespace ZcmApiClient.Contracts;

public interface IZcmApiClientBuilder
{
    IZcmApiClient Build();
}
