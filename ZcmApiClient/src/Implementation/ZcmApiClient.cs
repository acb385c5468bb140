/*
 * Each query builds a relative RestRequest, hands it to the transport, and returns the
 * deserialized Data. On a 401 the transport logs in again and retries once. Any other failure
 * throws before a value is returned.
 */
using RestSharp;
using ZcmApiClient.Contracts;
using ZcmApiClient.DataTransferObjects;
using ZcmApiClient.Resources;

namespace ZcmApiClient.Implementation;

public class ZcmApiClient : IZcmApiClient
{
    private readonly IZcmApiRestClient _zcmApiRestClient;

    public ZcmApiClient()
    {
        // The transport's underlying RestClient is created only inside Login. Because of that,
        // every query method depends on Login having run first.
        _zcmApiRestClient = new ZcmApiRestClient();
    }

    public void Login(ZcmApiConnectionSettings connectionSettings)
    {
        _zcmApiRestClient.Login(connectionSettings);
    }

    public ICollection<string>? GetResourceTypes()
    {
        var request = new RestRequest($"/v1/zorgs/resources/types");

        var response = _zcmApiRestClient.Get<ICollection<string>>(request);

        return response.Data;
    }

    public ICollection<ZorgApi>? GetAllZorgs()
    {
        var request = new RestRequest($"/v1/zorgs");

        var response = _zcmApiRestClient.Get<ICollection<ZorgApi>>(request);

        return response.Data;
    }

    public ZorgApi? GetZorg(Guid zorgIdentifer)
    {
        // Interpolation formats the Guid with hyphens in its default "D" form.
        var request = new RestRequest($"/v1/zorgs/{zorgIdentifer}");

        var response = _zcmApiRestClient.Get<ZorgApi>(request);

        return response.Data;
    }

    public ICollection<ResourceApi>? GetAllZorgResources(Guid zorgIdentifer)
    {
        var request = new RestRequest($"/v1/zorgs/{zorgIdentifer}/resources");

        var response = _zcmApiRestClient.Get<ICollection<ResourceApi>>(request);

        return response.Data;
    }

    public CloudSitesApi GetCloudSite(string siteIdentifier)
    {
        // Unlike the Guid-based lookups, the site identifier is a string and is inserted into the
        // path as given.
        var request = new RestRequest($"/v1/sites/{siteIdentifier}");

        var response = _zcmApiRestClient.Get<CloudSitesApi>(request);

        return response.Data;
    }
}
