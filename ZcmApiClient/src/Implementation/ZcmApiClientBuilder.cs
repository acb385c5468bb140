/*
 * Builds a new client on each call; Login must still be called on it.
 */
using ZcmApiClient.Contracts;

namespace ZcmApiClient.Implementation;

public class ZcmApiClientBuilder : IZcmApiClientBuilder
{
    public IZcmApiClient Build()
    {
        return new ZcmApiClient();
    }
}
