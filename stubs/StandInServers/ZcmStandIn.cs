/*
 * Stand-in for the ZCM server: Basic sign-in to a session passed in the x-ixdavan-session header,
 * and the ZORG, resource and site queries answered from the data file.
 */
using System.Text.Json.Nodes;

namespace StandInServers;

public class ZcmSettings
{
    public int Port { get; set; }
    public string User { get; set; } = "";
    public string Password { get; set; } = "";
    public double SessionLifetimeSeconds { get; set; }
}

public class ZcmStandIn(ZcmSettings settings, StandInData data)
{
    private const string SessionHeader = "x-ixdavan-session";
    private readonly SessionStore _sessions = new(settings.SessionLifetimeSeconds);

    public void Map(WebApplication app)
    {
        app.Use(async (context, next) =>
        {
            if (context.Request.Path != "/v1/session/add" && !_sessions.IsLive(context.Request.Headers[SessionHeader]))
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }
            await next();
        });

        app.MapPost("/v1/session/add", (HttpContext context) =>
        {
            if (StandInHost.BasicCredentials(context.Request) != (settings.User, settings.Password))
            {
                return Results.Unauthorized();
            }
            context.Response.Headers[SessionHeader] = _sessions.Issue();
            return Results.Ok();
        });

        app.MapGet("/v1/zorgs", () => Results.Json(data.Zorgs));

        app.MapGet("/v1/zorgs/resources/types", () => Results.Json(data.Resources
            .SelectMany(zorg => zorg.Value!.AsArray())
            .Select(resource => (string?)resource!["Type"])
            .Distinct()));

        app.MapGet("/v1/zorgs/{zorgId}", (string zorgId) => FindById(data.Zorgs, "ZorgIdentifier", zorgId) is { } zorg
            ? Results.Json(zorg)
            : Results.NotFound());

        app.MapGet("/v1/zorgs/{zorgId}/resources", (string zorgId) =>
        {
            if (FindById(data.Zorgs, "ZorgIdentifier", zorgId) is not { } zorg)
            {
                return Results.NotFound();
            }
            var key = (string)zorg["ZorgIdentifier"]!;
            return Results.Json(data.Resources[key] ?? new JsonArray());
        });

        app.MapGet("/v1/sites/{siteId}", (string siteId) => FindById(data.Sites, "SiteIdentifier", siteId) is { } site
            ? Results.Json(site)
            : Results.NotFound());
    }

    /// <summary>
    /// Ids are GUIDs, so they match whatever their letter case or format.
    /// </summary>
    private static JsonNode? FindById(JsonArray items, string idKey, string id) =>
        Guid.TryParse(id, out var guid)
            ? items.FirstOrDefault(item => Guid.Parse((string)item![idKey]!) == guid)
            : null;
}
