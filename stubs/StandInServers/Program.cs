/*
 * Starts the stand-ins for VCD, ZCM and the ZVMs on 127.0.0.1 with the ports of appsettings.json;
 * any setting can be overridden on the command line, e.g. --Zcm:Port=9990.
 */
using StandInServers;

var config = new ConfigurationBuilder()
    .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
    .AddCommandLine(args)
    .Build();
var certificate = StandInHost.LoadCertificate();
var data = StandInData.Load(Path.Combine(AppContext.BaseDirectory, config["DataFile"]!));
var vcd = config.GetSection("Vcd").Get<VcdSettings>()!;
vcd.UploadFolder = Path.Combine(AppContext.BaseDirectory, vcd.UploadFolder);
var zcm = config.GetSection("Zcm").Get<ZcmSettings>()!;
var zvm = config.GetSection("Zvm").Get<ZvmSettings>()!;

var apps = new[]
{
    await StandInHost.StartAsync(certificate, [vcd.Port], new VcdStandIn(vcd, data).Map),
    await StandInHost.StartAsync(certificate, [zcm.Port], new ZcmStandIn(zcm, data).Map),
    await StandInHost.StartAsync(certificate, zvm.Ports, ZvmStandIn.Map),
};
Console.WriteLine($"VCD stand-in: https://127.0.0.1:{vcd.Port} (provider user {vcd.ProviderUser})");
Console.WriteLine($"ZCM stand-in: https://127.0.0.1:{zcm.Port} (user {zcm.User})");
Console.WriteLine($"ZVM stand-ins: {string.Join(", ", zvm.Ports.Select(port => $"https://127.0.0.1:{port}"))}");
await Task.WhenAll(apps.Select(app => app.WaitForShutdownAsync()));
