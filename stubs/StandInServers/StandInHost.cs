/*
 * Shared parts of the stand-in servers for VCD, ZCM and the ZVMs: starting one HTTPS listener set
 * on 127.0.0.1 with the locally made certificate, the data file, and the sign-in sessions.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Server.Kestrel.Core;

namespace StandInServers;

public static class StandInHost
{
    /// <summary>
    /// The certificate is the one SSL_CERT_FILE names, so the clients trust what is served; its key
    /// lies beside it with the .key extension.
    /// </summary>
    public static X509Certificate2 LoadCertificate()
    {
        var certFile = Environment.GetEnvironmentVariable("SSL_CERT_FILE")
            ?? throw new InvalidOperationException("SSL_CERT_FILE must name the stand-ins' certificate");
        using var pem = X509Certificate2.CreateFromPemFile(certFile, Path.ChangeExtension(certFile, ".key"));
        // TLS on Windows needs the key loaded from PKCS#12 rather than the PEM's ephemeral one.
        return X509CertificateLoader.LoadPkcs12(pem.Export(X509ContentType.Pkcs12), null);
    }

    public static async Task<WebApplication> StartAsync(X509Certificate2 certificate, IEnumerable<int> ports, Action<WebApplication> map)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(kestrel =>
        {
            foreach (var port in ports)
            {
                // HTTP/1.1 keeps header names in the case they are written in.
                kestrel.Listen(IPAddress.Loopback, port, listen =>
                {
                    listen.Protocols = HttpProtocols.Http1;
                    listen.UseHttps(certificate);
                });
            }
        });
        var app = builder.Build();
        map(app);
        await app.StartAsync();
        return app;
    }

    public static int Port(this WebApplication app) => new Uri(app.Urls.First()).Port;

    public static (string User, string Password)? BasicCredentials(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        if (!header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header[6..].Trim())).Split(':', 2);
        return pair.Length == 2 ? (pair[0], pair[1]) : null;
    }
}

/// <summary>
/// Organisations, ZORGs, their resources and the sites, as the data file holds them.
/// </summary>
public class StandInData
{
    public required JsonArray Organisations { get; init; }
    public required JsonArray Zorgs { get; init; }
    public required JsonObject Resources { get; init; }
    public required JsonArray Sites { get; init; }

    public static StandInData Load(string path)
    {
        var root = JsonNode.Parse(File.ReadAllText(path))!.AsObject();
        return new StandInData
        {
            Organisations = root["organisations"]!.AsArray(),
            Zorgs = root["zorgs"]!.AsArray(),
            Resources = root["resources"]!.AsObject(),
            Sites = root["sites"]!.AsArray(),
        };
    }
}

/// <summary>
/// Session tokens that expire a fixed time after they are issued.
/// </summary>
public class SessionStore(double lifetimeSeconds)
{
    private readonly ConcurrentDictionary<string, DateTime> _expiries = new();

    public string Issue()
    {
        var token = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
        _expiries[token] = DateTime.UtcNow.AddSeconds(lifetimeSeconds);
        return token;
    }

    public bool IsLive(string? token) =>
        token != null && _expiries.TryGetValue(token, out var expiry) && expiry > DateTime.UtcNow;
}
