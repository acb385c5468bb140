/*
 * Contract for the whole client. It logs in with connection settings, manages UI plugins
 * (metadata, resource upload, tenant publishing) and lists or installs extensions over AMQP and
 * MQTT.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Newtonsoft.Json;
using NLog;
using RestSharp;
using VcdOpenApiClient.Authentication;
using VcdOpenApiClient.DataTransferObjects;
using VcdOpenApiClient.DataTransferObjects.VcdExtension;

namespace VcdOpenApiClient
{
    /// <summary>
    /// Vcloud Rest Api client
    /// </summary>
    public interface IVcdApiClient
    {
        /// <summary>
        /// Exposed as a string, while IVcdVersionSetter takes a System.Version.
        /// </summary>
        string VcdApiVersion { get; }
        bool IsMqttSupported { get; }
        void Login(VcdOpenApiConnectionSettings connectionSettings);
        ICollection<UiPluginMetadataExtended> GetUiPlugins();
        UiPluginMetadataExtended GetUiPlugin(string id);
        UiPluginMetadataExtended AddUiPlugin(UiPluginMetadata uiPluginMetadata);
        UiPluginMetadataExtended PutUiPlugin(string id, UiPluginMetadata uiPluginMetadata);
        void DeleteUiPlugin(string id);
        ICollection<EntityReference> GetUiPluginTenants(string id);
        InstallMqttPluginResult InstallMqttExtension(VcdMqttExtensionSettings mqttExtensionSettings);
        /// <summary>
        /// Takes the tenants to publish to and returns a collection of entity references. The All
        /// variant needs only the plugin id.
        /// </summary>
        ICollection<EntityReference> PostUiPluginPublish(string id, IEnumerable<EntityReference> publishTenantsBody);
        ICollection<EntityReference> PostUiPluginPublishAll(string id);
        void SetMqttPluginApiFilter(Uri apiFiltersUri, string urlPattern);
        ICollection<EntityReference> PostUiPluginUnpublish(string id, IEnumerable<EntityReference> unpublishTenantsBody);
        ICollection<EntityReference> PostUiPluginUnpublishAll(string id);
        void DeleteUiPluginResource(string id);
        /// <summary>
        /// The plugin resource is passed as raw bytes.
        /// </summary>
        void UploadUiPluginResource(string id, byte[] buffer);
        /// <summary>
        /// These records are what VcdAmqpExtensionSettings.Equals compares against, so a caller can
        /// find an installed extension with the same name and namespace.
        /// </summary>
        IEnumerable<AdminServiceRecord> GetAmqpExtensions();
        MqttExtensionsList GetMqttExtensions();
        /// <summary>
        /// The settings convert implicitly to a Service document with one enabled API filter.
        /// </summary>
        void InstallAmqpExtension(VcdAmqpExtensionSettings vCDExtensionSettings);
    }
}
