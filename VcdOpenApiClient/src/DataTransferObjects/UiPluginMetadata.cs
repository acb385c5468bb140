/*
 * JSON body for registering or updating a UI plugin, and the base of the type read back from the
 * server. AddUiPlugin and PutUiPlugin send a GetCopy of it rather than the caller's object.
 */
using Newtonsoft.Json;

namespace VcdOpenApiClient.DataTransferObjects;

public class UiPluginMetadata
{
    public const string IXDAVAN_VENDOR = "Ixdavan";

    /// <summary>
    /// Required.Always makes Newtonsoft reject a missing value when reading and a null value when
    /// writing, so these five must be set before the object is sent.
    /// </summary>
    [JsonProperty("pluginName", Required = Required.Always)]
    public string? PluginName { get; set; }

    [JsonProperty("vendor", Required = Required.Always)]
    public string? Vendor { get; set; }

    [JsonProperty("description", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string? Description { get; set; }

    [JsonProperty("version", Required = Required.Always)]
    public string? Version { get; set; }

    [JsonProperty("license", Required = Required.Always)]
    public string? License { get; set; }

    [JsonProperty("link", Required = Required.Always)]
    public string? Link { get; set; }

    /// <summary>
    /// Required.Default tenantScoped attribute default is false in postman collection
    /// https://code.vmware.com/apis/322/vmware-cloud-director/doc/doc/operations/POST-CreatePlugin.html
    /// </summary>
    [JsonProperty("tenant_scoped", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public bool? TenantScoped { get; set; }

    /// <summary>
    /// Required.Default providerScoped attribute default is false in postman collection
    /// https://code.vmware.com/apis/322/vmware-cloud-director/doc/doc/operations/POST-CreatePlugin.html
    /// </summary>
    [JsonProperty("provider_scoped", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public bool? ProviderScoped { get; set; }

    /// <summary>
    /// Required.Default enabled attribute default is true in postman collection
    /// https://code.vmware.com/apis/322/vmware-cloud-director/doc/doc/operations/POST-CreatePlugin.html
    /// </summary>
    [JsonProperty("enabled", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public bool? Enabled { get; set; }

    /// <summary>
    /// The parameterless constructor lets Newtonsoft create instances when it reads responses.
    /// </summary>
    public UiPluginMetadata()
    {
    }

    /// <summary>
    /// Copies each argument straight in; a null optional flag stays out of the JSON.
    /// </summary>
    public UiPluginMetadata(string? pluginName, string? vendor, string? description, string? version, string? license,
        string? link, bool? tenantScoped, bool? providerScoped, bool? enabled)
    {
        PluginName = pluginName;
        Vendor = vendor;
        Description = description;
        Version = version;
        License = license;
        Link = link;
        TenantScoped = tenantScoped;
        ProviderScoped = providerScoped;
        Enabled = enabled;
    }

    /// <summary>
    /// Builds a new plain UiPluginMetadata from the nine base fields, so when the source is a
    /// UiPluginMetadataExtended the copy carries no id, status or resource path into a request
    /// body.
    /// </summary>
    public UiPluginMetadata GetCopy()
    {
        return new UiPluginMetadata(PluginName, Vendor, Description, Version, License, Link, TenantScoped, ProviderScoped, Enabled);
    }
}
