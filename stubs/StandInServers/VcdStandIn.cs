/*
 * Stand-in for a VCD (VMware Cloud Director) server: the versions list, provider sign-in with
 * expiring tokens, the Accept version check, AMQP and MQTT extensions with their API filters, UI
 * plugins with their tenants, and the two-step plugin resource upload. State is kept in memory;
 * uploaded resources are kept in a folder from the settings.
 */
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace StandInServers;

public class VcdSettings
{
    public int Port { get; set; }
    public string ProviderUser { get; set; } = "";
    public string ProviderPassword { get; set; } = "";
    public string[] Versions { get; set; } = [];
    public double TokenLifetimeSeconds { get; set; }
    public string UploadFolder { get; set; } = "";
}

public class VcdStandIn(VcdSettings settings, StandInData data)
{
    private const string TokenHeader = "X-VMWARE-VCLOUD-ACCESS-TOKEN";
    private static readonly XNamespace VersionsNs = "http://www.vmware.com/vcloud/versions";
    private static readonly XNamespace VcloudNs = "http://www.vmware.com/vcloud/v1.5";
    private static readonly XNamespace ExtensionNs = "http://www.vmware.com/vcloud/extension/v1.5";
    private static readonly string[] EditablePluginFields =
        ["pluginName", "vendor", "description", "version", "license", "link", "tenant_scoped", "provider_scoped", "enabled"];

    private readonly SessionStore _tokens = new(settings.TokenLifetimeSeconds);
    private readonly object _lock = new();
    private readonly Dictionary<string, Extension> _extensions = new();
    private readonly Dictionary<string, Plugin> _plugins = new();
    private readonly Dictionary<string, (string PluginId, string FileName, long Size)> _transfers = new();

    private class Extension
    {
        public bool IsMqtt;
        public string Name = "", Namespace = "", RoutingKey = "", Exchange = "", Vendor = "", Version = "";
        public bool Enabled;
        public List<string> UrlPatterns = new();
    }

    private class Plugin(JsonObject fields)
    {
        public JsonObject Fields = fields;
        public List<JsonObject> Tenants = new();
        public string? ResourceFile;
    }

    public void Map(WebApplication app)
    {
        app.Use(async (context, next) =>
        {
            var path = context.Request.Path;
            if (path == "/api/versions" || path == "/cloudapi/1.0.0/sessions/provider")
            {
                await next();
                return;
            }
            var authorization = context.Request.Headers.Authorization.ToString();
            if (!authorization.StartsWith("Bearer ") || !_tokens.IsLive(authorization[7..]))
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }
            var version = Regex.Match(context.Request.Headers.Accept.ToString(), @"version=([0-9.]+)");
            if (!version.Success || !settings.Versions.Contains(version.Groups[1].Value))
            {
                context.Response.StatusCode = StatusCodes.Status406NotAcceptable;
                return;
            }
            await next();
        });

        app.MapGet("/api/versions", (HttpContext context) => Xml(new XElement(VersionsNs + "SupportedVersions",
            settings.Versions.OrderBy(Version.Parse).Select(version => new XElement(VersionsNs + "VersionInfo",
                new XElement(VersionsNs + "Version", version),
                new XElement(VersionsNs + "LoginUrl", $"https://{context.Request.Host}/api/sessions")))),
            "application/xml"));

        app.MapPost("/cloudapi/1.0.0/sessions/provider", (HttpContext context) =>
        {
            if (StandInHost.BasicCredentials(context.Request) != (settings.ProviderUser, settings.ProviderPassword))
            {
                return Results.Unauthorized();
            }
            context.Response.Headers[TokenHeader] = _tokens.Issue();
            // This stub's body holds only the user name as a string, whereas VCD returns a session
            // object whose user is an object with name and id, alongside org, site and roles.
            return Results.Json(new { user = settings.ProviderUser });
        });

        MapExtensions(app);
        MapUiPlugins(app);
        MapTenants(app);
        MapPluginResource(app);
    }

    private void MapExtensions(WebApplication app)
    {
        // This stub ignores query parameters such as filter, page and pageSize and lists every
        // AMQP service with no paging attributes, whereas VCD filters and pages the records and
        // reports total, page and pageSize.
        app.MapGet("/api/admin/extension/service/query", (HttpContext context) =>
        {
            lock (_lock)
            {
                // isAuthorizationEnabled and priority are always false and 0 here, whatever the
                // service was registered with, whereas VCD reports each service's own values.
                return Xml(new XElement(VcloudNs + "QueryResultRecords",
                    _extensions.Where(e => !e.Value.IsMqtt).Select(e => new XElement(VcloudNs + "AdminServiceRecord",
                        new XAttribute("name", e.Value.Name),
                        new XAttribute("namespace", e.Value.Namespace),
                        new XAttribute("routingKey", e.Value.RoutingKey),
                        new XAttribute("exchange", e.Value.Exchange),
                        new XAttribute("enabled", e.Value.Enabled ? "true" : "false"),
                        new XAttribute("isAuthorizationEnabled", "false"),
                        new XAttribute("priority", "0"),
                        new XAttribute("href", $"https://{context.Request.Host}/api/admin/extension/service/{e.Key}")))),
                    "application/vnd.vmware.vcloud.query.records+xml");
            }
        });

        app.MapPost("/api/admin/extension/service", async (HttpContext context) =>
        {
            var service = (await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, context.RequestAborted)).Root;
            if (service?.Name != ExtensionNs + "Service")
            {
                return Results.BadRequest();
            }
            // Only the name, namespace, routing key, exchange, enabled flag and URL patterns are
            // kept, so elements such as Priority are dropped. The reply carries no href, unlike
            // VCD's, which links the new service.
            var extension = new Extension
            {
                Name = (string?)service.Attribute("name") ?? "",
                Namespace = (string?)service.Element(ExtensionNs + "Namespace") ?? "",
                RoutingKey = (string?)service.Element(ExtensionNs + "RoutingKey") ?? "",
                Exchange = (string?)service.Element(ExtensionNs + "Exchange") ?? "",
                Enabled = (bool?)service.Element(ExtensionNs + "Enabled") ?? false,
                UrlPatterns = service.Descendants(ExtensionNs + "UrlPattern").Select(pattern => pattern.Value).ToList(),
            };
            lock (_lock)
            {
                _extensions[Guid.NewGuid().ToString()] = extension;
            }
            return Xml(new XElement(ExtensionNs + "Service", new XAttribute("name", extension.Name),
                new XElement(ExtensionNs + "Namespace", extension.Namespace),
                new XElement(ExtensionNs + "Enabled", extension.Enabled ? "true" : "false"),
                new XElement(ExtensionNs + "RoutingKey", extension.RoutingKey),
                new XElement(ExtensionNs + "Exchange", extension.Exchange),
                extension.UrlPatterns.Select(pattern => new XElement(ExtensionNs + "ApiFilters",
                    new XElement(ExtensionNs + "ApiFilter", new XElement(ExtensionNs + "UrlPattern", pattern))))),
                "application/vnd.vmware.admin.service+xml", StatusCodes.Status201Created);
        });

        // This stub returns all MQTT extensions in one values array, ignoring query parameters and
        // omitting resultTotal, page, pageSize and pageCount, which VCD's paged cloudapi lists
        // carry.
        app.MapGet("/cloudapi/extensions/api", () =>
        {
            lock (_lock)
            {
                return Results.Json(new JsonObject
                {
                    ["values"] = new JsonArray(_extensions.Where(e => e.Value.IsMqtt).Select(e => (JsonNode)new JsonObject
                    {
                        ["id"] = e.Key,
                        ["name"] = e.Value.Name,
                        ["enabled"] = e.Value.Enabled,
                        ["vendor"] = e.Value.Vendor,
                        ["version"] = e.Value.Version,
                    }).ToArray()),
                });
            }
        });

        app.MapPost("/cloudapi/extensions/api", (HttpContext context, JsonObject body) =>
        {
            var id = Guid.NewGuid().ToString();
            lock (_lock)
            {
                _extensions[id] = new Extension
                {
                    IsMqtt = true,
                    Name = (string?)body["name"] ?? "",
                    Enabled = (bool?)body["enabled"] ?? false,
                    Vendor = (string?)body["vendor"] ?? "",
                    Version = (string?)body["version"] ?? "",
                };
            }
            var service = $"https://{context.Request.Host}/api/admin/extension/service/{id}";
            context.Response.Headers.Link = $"<{service}>;rel=\"alternate\",<{service}/apifilters>;rel=\"down\"";
            body["id"] = id;
            return Results.Json(body, statusCode: StatusCodes.Status201Created);
        });

        app.MapPost("/api/admin/extension/service/{id}/apifilters", async (HttpContext context, string id) =>
        {
            var filter = (await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, context.RequestAborted)).Root;
            var pattern = filter?.Element(ExtensionNs + "UrlPattern")?.Value;
            if (pattern == null)
            {
                return Results.BadRequest();
            }
            lock (_lock)
            {
                if (!_extensions.TryGetValue(id, out var extension))
                {
                    return Results.NotFound();
                }
                extension.UrlPatterns.Add(pattern);
            }
            return Xml(new XElement(ExtensionNs + "ApiFilter", new XElement(ExtensionNs + "UrlPattern", pattern)),
                "application/vnd.vmware.admin.apifilter+xml", StatusCodes.Status201Created);
        });
    }

    private void MapUiPlugins(WebApplication app)
    {
        app.MapGet("/cloudapi/extensions/ui", () =>
        {
            lock (_lock)
            {
                return Results.Json(new JsonArray(_plugins.Values.Select(plugin => plugin.Fields.DeepClone()).ToArray()));
            }
        });

        app.MapPost("/cloudapi/extensions/ui", (JsonObject body) =>
        {
            var fields = EditableFields(body);
            fields["id"] = $"urn:vcloud:uiPlugin:{Guid.NewGuid()}";
            fields["plugin_status"] = "unavailable";
            fields["resourcePath"] = null;
            lock (_lock)
            {
                _plugins[(string)fields["id"]!] = new Plugin(fields);
                return Results.Json(fields.DeepClone(), statusCode: StatusCodes.Status201Created);
            }
        });

        app.MapGet("/cloudapi/extensions/ui/{id}", (string id) => WithPlugin(id, plugin => Results.Json(plugin.Fields.DeepClone())));

        app.MapPut("/cloudapi/extensions/ui/{id}", (string id, JsonObject body) => WithPlugin(id, plugin =>
        {
            var fields = EditableFields(body);
            foreach (var serverField in new[] { "id", "plugin_status", "resourcePath" })
            {
                fields[serverField] = plugin.Fields[serverField]?.DeepClone();
            }
            plugin.Fields = fields;
            return Results.Json(fields.DeepClone());
        }));

        app.MapDelete("/cloudapi/extensions/ui/{id}", (string id) => WithPlugin(id, plugin =>
        {
            DeleteResourceFile(plugin);
            _plugins.Remove(id);
            return Results.NoContent();
        }));
    }

    private void MapTenants(WebApplication app)
    {
        const string tenants = "/cloudapi/extensions/ui/{id}/tenants";

        app.MapGet(tenants, (string id) => WithPlugin(id, TenantList));

        app.MapPost(tenants + "/publish", (string id, JsonArray body) => WithPlugin(id, plugin =>
        {
            foreach (var tenant in body.OfType<JsonObject>().Where(tenant => !plugin.Tenants.Any(t => SameTenant(t, tenant))))
            {
                plugin.Tenants.Add((JsonObject)tenant.DeepClone());
            }
            return TenantList(plugin);
        }));

        app.MapPost(tenants + "/publishAll", (string id) => WithPlugin(id, plugin =>
        {
            plugin.Tenants = data.Organisations.Select(org => (JsonObject)org!.DeepClone()).ToList();
            return TenantList(plugin);
        }));

        app.MapPost(tenants + "/unpublish", (string id, JsonArray body) => WithPlugin(id, plugin =>
        {
            plugin.Tenants.RemoveAll(t => body.OfType<JsonObject>().Any(tenant => SameTenant(t, tenant)));
            return TenantList(plugin);
        }));

        app.MapPost(tenants + "/unpublishAll", (string id) => WithPlugin(id, plugin =>
        {
            plugin.Tenants.Clear();
            return TenantList(plugin);
        }));
    }

    private void MapPluginResource(WebApplication app)
    {
        app.MapPost("/cloudapi/extensions/ui/{id}/plugin", (HttpContext context, string id, JsonObject uploadSpec) =>
            WithPlugin(id, plugin =>
            {
                var fileName = Path.GetFileName((string?)uploadSpec["fileName"] ?? "");
                if (fileName.Length == 0 || uploadSpec["size"] is not JsonValue size)
                {
                    return Results.BadRequest();
                }
                var transferId = Guid.NewGuid().ToString();
                _transfers[transferId] = (id, fileName, size.GetValue<long>());
                context.Response.Headers.Link =
                    $"<https://{context.Request.Host}/transfer/{transferId}/{fileName}>;rel=\"upload:default\";type=\"application/octet-stream\"";
                return Results.NoContent();
            }));

        app.MapPut("/transfer/{transferId}/{fileName}", async (HttpContext context, string transferId) =>
        {
            using var content = new MemoryStream();
            await context.Request.Body.CopyToAsync(content, context.RequestAborted);
            lock (_lock)
            {
                if (!_transfers.TryGetValue(transferId, out var transfer) || !_plugins.TryGetValue(transfer.PluginId, out var plugin))
                {
                    return Results.NotFound();
                }
                if (content.Length != transfer.Size)
                {
                    return Results.BadRequest($"Expected {transfer.Size} bytes, got {content.Length}");
                }
                _transfers.Remove(transferId);
                DeleteResourceFile(plugin);
                Directory.CreateDirectory(settings.UploadFolder);
                plugin.ResourceFile = Path.Combine(settings.UploadFolder, $"{transferId}-{transfer.FileName}");
                File.WriteAllBytes(plugin.ResourceFile, content.ToArray());
                plugin.Fields["plugin_status"] = "ready";
                plugin.Fields["resourcePath"] = $"https://{context.Request.Host}/tenant/plugins/{transferId}/";
                return Results.Ok();
            }
        });

        app.MapDelete("/cloudapi/extensions/ui/{id}/plugin", (string id) => WithPlugin(id, plugin =>
        {
            DeleteResourceFile(plugin);
            return Results.NoContent();
        }));
    }

    private IResult WithPlugin(string id, Func<Plugin, IResult> action)
    {
        lock (_lock)
        {
            return _plugins.TryGetValue(id, out var plugin) ? action(plugin) : Results.NotFound();
        }
    }

    private static IResult TenantList(Plugin plugin) =>
        Results.Json(new JsonArray(plugin.Tenants.Select(tenant => tenant.DeepClone()).ToArray()));

    private static bool SameTenant(JsonObject a, JsonObject b) =>
        (string?)a["id"] is { } id ? id == (string?)b["id"] : (string?)a["name"] == (string?)b["name"];

    private static JsonObject EditableFields(JsonObject body) =>
        new(EditablePluginFields.Where(body.ContainsKey).Select(field => KeyValuePair.Create(field, body[field]?.DeepClone())));

    private static void DeleteResourceFile(Plugin plugin)
    {
        if (plugin.ResourceFile != null)
        {
            File.Delete(plugin.ResourceFile);
            plugin.ResourceFile = null;
        }
        plugin.Fields["plugin_status"] = "unavailable";
        plugin.Fields["resourcePath"] = null;
    }

    private static IResult Xml(XElement root, string contentType, int statusCode = StatusCodes.Status200OK) =>
        Results.Content(new XDocument(root).ToString(), contentType, null, statusCode);
}
