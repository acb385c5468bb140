/*
 * Client for VCD's admin and cloudapi endpoints: AMQP and MQTT extension setup, UI plugin
 * registration, tenant publishing and plugin package upload. Login must run first. It creates a
 * JSON and an XML REST client that share one authenticator, negotiates the API version from
 * /api/versions, passes that version to all three, then authenticates. MQTT calls are allowed only
 * when the server's highest version is high enough, and they request that version in their own
 * Accept header; other calls use the negotiated lowest version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Serialization;
using NLog;
using RestSharp;
using VcdOpenApiClient.Authentication;
using VcdOpenApiClient.Contracts;
using VcdOpenApiClient.DataTransferObjects;
using VcdOpenApiClient.DataTransferObjects.VcdExtension;
using VcdOpenApiClient.Implementation;

namespace VcdOpenApiClient;

public class VcdApiClient : IVcdApiClient
{
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

    // API version Constants
    private static readonly Version _smallestSupportedVcdApiVersion = new("33.0"); // VCD v10.2
    private static readonly Version _mqttApiVersion = new("35.0");                 // VCD v10.4.1

    /// <summary>
    /// Both stay null until Login, and the public API methods dereference them with !, so calling
    /// those methods earlier throws NullReferenceException.
    /// </summary>
    private VcdOpenApiJsonRestClient? _vcdOpenApiJsonRestClient;
    private VcdOpenApiXmlRestClient? _vcdOpenApiXmlRestClient;

    /// <summary>
    /// The server's oldest listed version, raised to 33.0 if it is lower, which goes into the
    /// default Accept headers; the property below holds the newest listed version.
    /// </summary>
    public Version LowestVcdApiVersion { get; private set; }
    public Version HighestSupportedVcdApiVersion { get; private set; }
    public string VcdApiVersion => GetVcdVersionString(LowestVcdApiVersion);
    /// <summary>
    /// True only when the server's newest version is at least 35.0, as with a list that ends at
    /// 36.0.
    /// </summary>
    public bool IsMqttSupported => HighestSupportedVcdApiVersion >= _mqttApiVersion;
    public void Login(VcdOpenApiConnectionSettings connectionSettings)
    {
        var vcdOpenApiAuthenticator = new VcdAuthenticator(connectionSettings);

        _vcdOpenApiJsonRestClient = new VcdOpenApiJsonRestClient(connectionSettings.GetHostUrl(), vcdOpenApiAuthenticator);
        _vcdOpenApiXmlRestClient = new VcdOpenApiXmlRestClient(connectionSettings.GetHostUrl(), vcdOpenApiAuthenticator);

        // Version negotiation runs before Authenticate is called here, and the authenticator
        // receives the same version as both clients.
        SetApiVersion(new IVcdVersionSetter[] { vcdOpenApiAuthenticator, _vcdOpenApiJsonRestClient, _vcdOpenApiXmlRestClient });

        vcdOpenApiAuthenticator.Authenticate();
    }

    public IEnumerable<AdminServiceRecord> GetAmqpExtensions()
    {
        var getAmqpConfigRequest = new RestRequest("/api/admin/extension/service/query");
        // Uses the XML client's default Accept header and returns the AdminServiceRecords from the
        // query result.
        var response = _vcdOpenApiXmlRestClient!.Get<QueryResultRecords>(getAmqpConfigRequest);

        return response.Data.AdminServiceRecords;
    }

    public MqttExtensionsList GetMqttExtensions()
    {
        VerifyMqttSupported();

        var getMqttConfigRequest = new RestRequest("cloudapi/extensions/api");
        var versionString = GetVcdVersionString(HighestSupportedVcdApiVersion);
        // Overrides Accept with the highest version, such as 36.0, which VerifyMqttSupported has
        // already checked is at least 35.0.
        getMqttConfigRequest.AddHeader(Consts.AcceptTitle, $"application/json;version={versionString}");
        var response = _vcdOpenApiJsonRestClient!.Get<MqttExtensionsList>(getMqttConfigRequest);

        return response.Data;
    }

    public void InstallAmqpExtension(VcdAmqpExtensionSettings vCDExtensionSettings)
    {
        var postAmqpConfigRequest = new RestRequest("/api/admin/extension/service")
            .AddXmlBody((Service)vCDExtensionSettings);
        postAmqpConfigRequest.AddHeader(Consts.ContentTypeTitle, "application/vnd.vmware.admin.service+xml");
        _vcdOpenApiXmlRestClient!.Post<Service>(postAmqpConfigRequest);
    }

    public InstallMqttPluginResult InstallMqttExtension(VcdMqttExtensionSettings mqttExtensionSettings)
    {
        VerifyMqttSupported();

        var postMqttConfigRequest = new RestRequest("cloudapi/extensions/api")
            .AddJsonBody(mqttExtensionSettings);
        var versionString = GetVcdVersionString(HighestSupportedVcdApiVersion);
        postMqttConfigRequest.AddHeader(Consts.AcceptTitle, $"application/json;version={versionString}");

        // Post throws on any unsuccessful status, so the result parsed below always comes from a
        // successful response.
        var result = _vcdOpenApiJsonRestClient!.Post<VcdMqttExtensionSettings>(postMqttConfigRequest);

        return GetInstallMqttExtensionResult(result);
    }

    public ICollection<UiPluginMetadataExtended> GetUiPlugins()
    {
        var getUiPluginsRequest = new RestRequest("cloudapi/extensions/ui");

        return _vcdOpenApiJsonRestClient!.Get<ICollection<UiPluginMetadataExtended>>(getUiPluginsRequest).Data;
    }

    public UiPluginMetadataExtended GetUiPlugin(string id)
    {
        var getUiPluginRequest = new RestRequest($"cloudapi/extensions/ui/{id}");
        return _vcdOpenApiJsonRestClient!.Get<UiPluginMetadataExtended>(getUiPluginRequest).Data;
    }

    public UiPluginMetadataExtended AddUiPlugin(UiPluginMetadata uiPluginMetadata)
    {
        // Because GetCopy sends only the base fields, passing a UiPluginMetadataExtended puts no
        // id or status in the body.
        var postUiPluginRequest = new RestRequest("cloudapi/extensions/ui")
            .AddJsonBody(uiPluginMetadata.GetCopy());
        return _vcdOpenApiJsonRestClient!.Post<UiPluginMetadataExtended>(postUiPluginRequest).Data;
    }

    public UiPluginMetadataExtended PutUiPlugin(string id, UiPluginMetadata uiPluginMetadata)
    {
        var putUiPluginRequest = new RestRequest($"cloudapi/extensions/ui/{id}")
            .AddJsonBody(uiPluginMetadata.GetCopy());
        return _vcdOpenApiJsonRestClient!.Put<UiPluginMetadataExtended>(putUiPluginRequest).Data;
    }

    public void DeleteUiPlugin(string id)
    {
        var deleteUiPluginRequest = new RestRequest($"cloudapi/extensions/ui/{id}");
        _vcdOpenApiJsonRestClient!.Delete<object>(deleteUiPluginRequest);
    }

    public ICollection<EntityReference> GetUiPluginTenants(string id)
    {
        var getUiPluginTenantsRequest = new RestRequest($"cloudapi/extensions/ui/{id}/tenants");
        return _vcdOpenApiJsonRestClient!.Get<ICollection<EntityReference>>(getUiPluginTenantsRequest).Data;
    }

    public ICollection<EntityReference> PostUiPluginPublish(string id, IEnumerable<EntityReference> publishTenantsBody)
    {
        // Returns the tenant references the server sends back; the All variants below send no
        // body.
        var postUiPluginPublishRequest = new RestRequest($"cloudapi/extensions/ui/{id}/tenants/publish")
            .AddJsonBody(publishTenantsBody);
        return _vcdOpenApiJsonRestClient!.Post<ICollection<EntityReference>>(postUiPluginPublishRequest).Data;
    }

    public ICollection<EntityReference> PostUiPluginPublishAll(string id)
    {
        var postUiPluginPublishAllRequest = new RestRequest($"cloudapi/extensions/ui/{id}/tenants/publishAll");
        return _vcdOpenApiJsonRestClient!.Post<ICollection<EntityReference>>(postUiPluginPublishAllRequest).Data;
    }

    public ICollection<EntityReference> PostUiPluginUnpublish(string id, IEnumerable<EntityReference> unpublishTenantsBody)
    {
        var postUiPluginUnpublishRequest = new RestRequest($"cloudapi/extensions/ui/{id}/tenants/unpublish")
            .AddJsonBody(unpublishTenantsBody);
        return _vcdOpenApiJsonRestClient!.Post<ICollection<EntityReference>>(postUiPluginUnpublishRequest).Data;
    }

    public ICollection<EntityReference> PostUiPluginUnpublishAll(string id)
    {
        var postUiPluginUnpublishAllRequest = new RestRequest($"cloudapi/extensions/ui/{id}/tenants/unpublishAll");
        return _vcdOpenApiJsonRestClient!.Post<ICollection<EntityReference>>(postUiPluginUnpublishAllRequest).Data;
    }

    public void DeleteUiPluginResource(string id)
    {
        var deleteUiPluginResourcesRequest = new RestRequest($"cloudapi/extensions/ui/{id}/plugin");
        _vcdOpenApiJsonRestClient!.Delete<object>(deleteUiPluginResourcesRequest);
    }

    public void UploadUiPluginResource(string id, byte[] buffer)
    {
        // A random GUID names the artifact and Size is the buffer's byte count; Checksum stays
        // null, so only the default sha1 algorithm is sent.
        var artifactFileName = Guid.NewGuid();
        var uploadSpec = new UploadSpec
        {
            FileName = artifactFileName.ToString(),
            Size = buffer.Length
        };

        var postUiPluginResourceRequest = new RestRequest($"cloudapi/extensions/ui/{id}/plugin")
            .AddJsonBody(uploadSpec);

        var postUiPluginResourceResponse = _vcdOpenApiJsonRestClient!.Post<object>(postUiPluginResourceRequest);

        // First throws InvalidOperationException when the response has no Link header.
        var link = postUiPluginResourceResponse.Headers!.First(x => x.Name.Equals("Link")).Value;
        // The upload address is the first ';' segment with its angle brackets removed, so "<U>;
        // rel=a" gives "U".
        var uploadUrl = link!.ToString()!.Split(';').First().Trim(new[] { '<', '>' });

        var artifactUploadRequest = new RestRequest(uploadUrl);
        // The zip bytes go as the raw body with an explicit length and type; the PUT uses the JSON
        // client, so the same retry and error rules apply.
        artifactUploadRequest.AddParameter("application/zip", buffer, ParameterType.RequestBody);
        artifactUploadRequest.AddHeader("Content-Length", buffer.Length.ToString());
        artifactUploadRequest.AddHeader(Consts.ContentTypeTitle, "application/zip");

        _vcdOpenApiJsonRestClient.Put<object>(artifactUploadRequest);
    }

    public void SetMqttPluginApiFilter(Uri apiFiltersUri, string urlPattern)
    {
        // Only the URI's LocalPath is used, so the request resolves against the XML client's host
        // and any query string is dropped.
        var postApiFilterRequest = new RestRequest(apiFiltersUri.LocalPath).AddXmlBody(new ApiFilter { UrlPattern = urlPattern });
        postApiFilterRequest.AddHeader(Consts.ContentTypeTitle, "application/vnd.vmware.admin.apiFilter+xml");
        _vcdOpenApiXmlRestClient!.Post<ApiFilter>(postApiFilterRequest);
    }

    private void SetApiVersion(IVcdVersionSetter[] versionSetters)
    {
        void ValidateHighestApiVersion(Version apiVersion)
        {
            if (apiVersion < _smallestSupportedVcdApiVersion)
            {
                throw new ArgumentOutOfRangeException(nameof(apiVersion), "This VCD version is too old.\nPlease contact the system administrator");
            }
        }

        var apiVersions = GetApiVersions();

        // Treats the list as ascending, taking the first entry as lowest and the last as highest;
        // an empty list makes First throw.
        var lowestVersion = apiVersions.First().Version;
        var highestVersion = apiVersions.Last().Version;
        var currentVcdApiVersion = ConvertToVersion(lowestVersion);
        var highestVcdApiVersion = ConvertToVersion(highestVersion);

        // The newest version decides support: a list ending at 32.0 throws, while a list from 31.0
        // to 36.0 passes and its lowest is raised to 33.0 below.
        ValidateHighestApiVersion(highestVcdApiVersion);

        if (currentVcdApiVersion < _smallestSupportedVcdApiVersion)
        {
            currentVcdApiVersion = _smallestSupportedVcdApiVersion;
        }

        HighestSupportedVcdApiVersion = highestVcdApiVersion;
        LowestVcdApiVersion = currentVcdApiVersion;

        foreach (var versionSetter in versionSetters)
        {
            // Every setter passed in gets the same version, which is 33.0 in the example above.
            versionSetter.SetApiVersion(currentVcdApiVersion);
        }
    }

    private List<VcdApiVersions> GetApiVersions()
    {
        void ValidateResponse(IRestResponse<VcdSupportedVersionsType> response)
        {
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception(response.ErrorMessage);
            }
        }

        var restRequest = new RestRequest("/api/versions");

        try
        {
            // ignoreErrors returns an unsuccessful response, which ValidateResponse then rejects.
            var restResponse = _vcdOpenApiXmlRestClient!.Get<VcdSupportedVersionsType>(restRequest, true);

            // Only exactly 200 is accepted, so other success codes also throw here.
            ValidateResponse(restResponse);

            // The body is deserialized a second time, from Content, with XmlSerializer into the
            // namespaced SupportedVersions root.
            var serializer = new XmlSerializer(typeof(VcdSupportedVersionsType));

            using (var reader = new StringReader(restResponse.Content!))
            {
                var supportedVersions = (VcdSupportedVersionsType?)serializer.Deserialize(reader);

                return supportedVersions!.VersionInfo;
            }
        }
        catch (ArgumentOutOfRangeException e)
        {
            _logger.Warn(e);
            throw;
        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed to get API versions");
            throw new Exception("Failed to connect to VCD, please check service availability.");
        }
    }

    /// <summary>
    /// Throws before any request is built when the highest version is below 35.0, so MQTT calls
    /// fail at once on older servers.
    /// </summary>
    private void VerifyMqttSupported()
    {
        if (!IsMqttSupported)
        {
            var versionString = GetVcdVersionString(LowestVcdApiVersion);
            throw new InvalidOperationException($"MQTT is not supported for API version '{versionString}'");
        }
    }

    /// <summary>
    /// Keeps only major and minor: "36.0" gives Version(36,0), and so does "36.0.1"; a string with
    /// no dot throws IndexOutOfRangeException, and a non-numeric part throws FormatException.
    /// </summary>
    private static Version ConvertToVersion(string apiVersion)
    {
        var apiVersionSplit = apiVersion.Split('.');
        var majorVersion = int.Parse(apiVersionSplit[0]);
        var minorVersion = int.Parse(apiVersionSplit[1]);

        return new Version(majorVersion, minorVersion);
    }

    /// <summary>
    /// Formats major.minor only, so Version(35,0) becomes "35.0", the form used in the Accept
    /// version parameter.
    /// </summary>
    private static string GetVcdVersionString(Version apiVersion)
    {
        return apiVersion.ToString(2);
    }

    /// <summary>
    /// Splits the Link header on ';' and ',' and takes the first segment that ends in
    /// /apifilters&gt;, so "&lt;B/apifilters&gt;;rel=y,&lt;A&gt;" yields "B/apifilters". First
    /// throws if no segment matches, and the Uri constructor throws if the result is not absolute.
    /// </summary>
    private static InstallMqttPluginResult GetInstallMqttExtensionResult(IRestResponse<VcdMqttExtensionSettings> response)
    {
        return new InstallMqttPluginResult(response.Headers!
            .First(h => h.Name == "Link").Value!.ToString()!
            .Split(new[] { ';', ',' })
            .First(l => l.EndsWith("/apifilters>"))
            .Replace(">", string.Empty)
            .Replace("<", string.Empty));
    }
}
