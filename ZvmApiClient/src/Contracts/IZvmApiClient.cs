namespace ZvmApiClient.Contracts;

/// <summary>
/// Checks whether a recovery manager answers at its address.
/// </summary>
public interface IZvmApiClient
{
    /// <summary>
    /// zvmUrl is https://host[:port]; true when the manager answers with a success status.
    /// </summary>
    bool CheckZvmConnection(string zvmUrl);
}
