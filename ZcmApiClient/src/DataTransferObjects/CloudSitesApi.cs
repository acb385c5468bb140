/*
 * JSON shape of one site returned by the sites endpoint. Newtonsoft binds each property to the
 * JSON field named in its attribute. The non-nullable Guid, bool, int and enum properties keep
 * their default values when a field is absent.
 */
using Newtonsoft.Json;

namespace ZcmApiClient.DataTransferObjects;

public class CloudSitesApi
{
    [JsonProperty("SiteIdentifier")]
    public Guid SiteIdentifier { get; set; }

    [JsonProperty("SiteName")]
    public string? SiteName { get; set; }

    [JsonProperty("CloudSiteType")]
    public string? CloudSiteType { get; set; }

    [JsonProperty("HostName")]
    public string? HostName { get; set; }

    [JsonProperty("ExternalHostName")]
    public string? ExternalHostName { get; set; }

    [JsonProperty("IsConnected")]
    public bool IsConnected { get; set; }

    [JsonProperty("IsEditEnabled")]
    public bool IsEditEnabled { get; set; }

    [JsonProperty("IsRemoveEnabled")]
    public bool IsRemoveEnabled { get; set; }

    [JsonProperty("NumberOfZorgs")]
    public int NumberOfZorgs { get; set; }

    [JsonProperty("Port")]
    public int Port { get; set; }

    [JsonProperty("ZvmVersion")]
    public string? ZvmVersion { get; set; }

    [JsonProperty("ZvmConnectionDescription")]
    public string? ZvmConnectionDescription { get; set; }

    /// <summary>
    /// Newtonsoft accepts either the enum's number or its name here.
    /// </summary>
    [JsonProperty("OsType")]
    public OsType OsType { get; set; }
}
