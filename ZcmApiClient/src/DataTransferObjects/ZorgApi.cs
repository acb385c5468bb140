/*
 * One organization as returned by the organizations endpoints. Resources holds only a link; the
 * resource list itself is fetched separately with GetAllZorgResources using ZorgIdentifier.
 */
using Newtonsoft.Json;

namespace ZcmApiClient.DataTransferObjects;

public class ZorgApi
{
    [JsonProperty("CloudSitesCount")]
    public long CloudSitesCount { get; set; }

    [JsonProperty("CrmIdentifier")]
    public object? CrmIdentifier { get; set; }

    [JsonProperty("CustomerSitesCount")]
    public long CustomerSitesCount { get; set; }

    [JsonProperty("EditEnabled")]
    public bool EditEnabled { get; set; }

    /// <summary>
    /// JSON binding uses the attribute string, spelling included. Renaming the C# property is
    /// harmless, but changing the attribute string stops the field from binding.
    /// </summary>
    [JsonProperty("IsHypervisorResourcesAvaliable")]
    public bool IsHypervisorResourcesAvaliable { get; set; }

    [JsonProperty("IsVCDResourcesAvaliable")]
    public bool IsVcdResourcesAvaliable { get; set; }

    [JsonProperty("Link")]
    public Link? Link { get; set; }

    [JsonProperty("Name")]
    public string? Name { get; set; }

    [JsonProperty("Permissions")]
    public Permissions? Permissions { get; set; }

    [JsonProperty("PreseedFolderName")]
    public string? PreseedFolderName { get; set; }

    [JsonProperty("RemoveEnabled")]
    public bool RemoveEnabled { get; set; }

    [JsonProperty("Resources")]
    public Link? Resources { get; set; }

    [JsonProperty("ZorgIdentifier")]
    public Guid ZorgIdentifier { get; set; }
}
