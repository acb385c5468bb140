using System.Text.Json.Nodes;
using Newtonsoft.Json;

namespace VcdOpenApiClient.DataTransferObjects;

/// <summary>
/// Server view of a plugin, adding the fields the server assigns.
/// </summary>
public class UiPluginMetadataExtended : UiPluginMetadata
{
    [JsonProperty("id", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Ignore)]
    public string? Id { get; set; }

    [JsonProperty("plugin_status", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Ignore)]
    public string? PluginStatus { get; set; }

    /* We do not directly use this property in our plugin.
     * We require that the plugin is installed to connect via https to our site.
     * And then we refer the plugin manager to our site by clicking the install plugin button.
     */
    [JsonProperty("resourcePath", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Ignore)]
    public string? ResourcePath { get; set; }

    /// <summary>
    /// Throws NullReferenceException when the status is null. The comparison is ordinal and
    /// case-sensitive.
    /// </summary>
    public bool IsPluginResourceInstalled() => PluginStatus!.Equals("ready");
}
