/*
 * Stand-in for the recovery managers (ZVMs): each port of the settings is one manager, which
 * answers a GET of its address with success.
 */
namespace StandInServers;

public class ZvmSettings
{
    public int[] Ports { get; set; } = [];
}

public static class ZvmStandIn
{
    public static void Map(WebApplication app) =>
        app.MapGet("/", (HttpContext context) => Results.Json(new { zvm = $"127.0.0.1:{context.Connection.LocalPort}", status = "running" }));
}
