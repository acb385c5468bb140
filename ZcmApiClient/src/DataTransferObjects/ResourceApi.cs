/*
 * One resource of an organization, returned by the organization resources endpoint, plus computed
 * checks on its VCD ownership fields.
 */
using Newtonsoft.Json;

namespace ZcmApiClient.DataTransferObjects;

public class ResourceApi
{
    [JsonProperty("CloudSiteName")]
    public string? CloudSiteName { get; set; }

    [JsonProperty("Identifier")]
    public string? Identifier { get; set; }

    [JsonProperty("Link")]
    public Link? Link { get; set; }

    [JsonProperty("MaskedName")]
    public string? MaskedName { get; set; }

    [JsonProperty("MaxStorageGB")]
    public long MaxStorageGb { get; set; }

    [JsonProperty("MaxVms")]
    public long MaxVms { get; set; }

    [JsonProperty("OwnerVCDOrgName")]
    public string? OwnerVcdOrgName { get; set; }

    [JsonProperty("OwnerVCDOrgId")]
    public string? OwnerVCDOrgId { get; set; }

    [JsonProperty("ResourceName")]
    public string? ResourceName { get; set; }

    [JsonProperty("SiteIdentifier")]
    public Guid SiteIdentifier { get; set; }

    [JsonProperty("Type")]
    public string? Type { get; set; }

    [JsonProperty("VirtualizationSite")]
    public string? VirtualizationSite { get; set; }

    /// <summary>
    /// Valid only when both the owner org name and the owner org id are non-empty.
    /// </summary>
    [JsonIgnore]
    public bool IsValidSite => !string.IsNullOrEmpty(OwnerVcdOrgName) && !string.IsNullOrEmpty(OwnerVCDOrgId);

    /// <summary>
    /// Set when the org name is present but the id is empty. It never holds together with
    /// IsValidSite, and both are false when the name is empty.
    /// </summary>
    [JsonIgnore]
    public bool IsZcmVersionOutdated => !string.IsNullOrEmpty(OwnerVcdOrgName) && string.IsNullOrEmpty(OwnerVCDOrgId);

    /// <summary>
    /// Ordinal, case-sensitive match. Unlike the two properties above, this has no JsonIgnore, so
    /// it is written out when an instance is serialized.
    /// </summary>
    public bool IsVcd => VirtualizationSite.Equals("Vcd");
    /// <summary>
    /// Takes the segment after the last colon, e.g. "a:b:c" gives "c"; an id with no colon is
    /// returned whole.
    /// </summary>
    public string? OrgId => OwnerVCDOrgId.Split(':').Last();
}
