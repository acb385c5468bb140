using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using StandInServers;

namespace QualeMex.Tests;

/// <summary>
/// Starts the stand-in servers on free loopback ports, with the settings and data file that the
/// start command uses.
/// </summary>
internal static class StandIns
{
    /// <summary>
    /// Every server uses this certificate unless StartVcd gets another one.
    /// </summary>
    private static readonly X509Certificate2 Certificate = StandInHost.LoadCertificate();
    private static readonly IConfiguration Settings = new ConfigurationBuilder()
        .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
        .Build();

    public static readonly StandInData Data = StandInData.Load(Path.Combine(AppContext.BaseDirectory, "standin-data.json"));

    /// <summary>
    /// Each read binds the section again into a new object, so a test may change it without
    /// affecting other tests.
    /// </summary>
    public static VcdSettings Vcd => Settings.GetSection("Vcd").Get<VcdSettings>()!;

    public static ZcmSettings Zcm => Settings.GetSection("Zcm").Get<ZcmSettings>()!;

    public static Task<WebApplication> StartVcd(VcdSettings settings, X509Certificate2? certificate = null)
    {
        settings.UploadFolder = Path.Combine(Path.GetTempPath(), $"vcd-uploads-{Guid.NewGuid()}");
        // Port 0 lets the OS choose the port; tests read the real one with Port().
        return StandInHost.StartAsync(certificate ?? Certificate, [0], new VcdStandIn(settings, Data).Map);
    }

    public static Task<WebApplication> StartZcm(ZcmSettings settings) =>
        StandInHost.StartAsync(Certificate, [0], new ZcmStandIn(settings, Data).Map);

    public static Task<WebApplication> StartZvm() => StandInHost.StartAsync(Certificate, [0], ZvmStandIn.Map);
}
