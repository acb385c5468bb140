/*
 * Public surface of the client: Login comes first, then organizations, their resources and sites
 * can be queried.
 */
using ZcmApiClient.DataTransferObjects;
using ZcmApiClient.Resources;

namespace ZcmApiClient;

public interface IZcmApiClient
{
    void Login(ZcmApiConnectionSettings connectionSettings);
    ICollection<string>? GetResourceTypes();
    ICollection<ZorgApi>? GetAllZorgs();
    ZorgApi? GetZorg(Guid zorgIdentifer);
    ICollection<ResourceApi>? GetAllZorgResources(Guid zorgIdentifer);
    CloudSitesApi GetCloudSite(string siteIdentifier);
}
