using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using RestSharp;
using StandInServers;
using VcdOpenApiClient;
using VcdOpenApiClient.Authentication;
using VcdOpenApiClient.DataTransferObjects;
using VcdOpenApiClient.DataTransferObjects.VcdExtension;
using VcdOpenApiClient.Implementation;
using Xunit;

namespace QualeMex.Tests;

public class VcdApiClientTests
{
    /// <summary>
    /// Shared plugin definition; tests that change it work on a GetCopy so the version here stays
    /// 1.0.0.
    /// </summary>
    private static readonly UiPluginMetadata Plugin = new("Ixdavan plugin", UiPluginMetadata.IXDAVAN_VENDOR, "ZVMs of the tenant",
        "1.0.0", "Proprietary", "https://ixdavan.example", true, true, true);

    /// <summary>
    /// Signs in with the provider user's name without its "@system" suffix, as a user types it.
    /// </summary>
    private static IVcdApiClient SignIn(WebApplication vcd, string? password = null)
    {
        IVcdApiClient client = new VcdApiClient();
        client.Login(Settings(vcd, password));
        return client;
    }

    private static VcdOpenApiConnectionSettings Settings(WebApplication vcd, string? password = null) => new()
    {
        Host = $"127.0.0.1:{vcd.Port()}",
        UserName = StandIns.Vcd.ProviderUser.Replace("@system", ""),
        Password = password ?? StandIns.Vcd.ProviderPassword,
    };

    /// <summary>
    /// StandIns.Vcd binds a new object, so setting Versions here changes only this server.
    /// </summary>
    private static VcdSettings WithVersions(params string[] versions)
    {
        var settings = StandIns.Vcd;
        settings.Versions = versions;
        return settings;
    }

    private static EntityReference Org(int index) => new()
    {
        Name = (string?)StandIns.Data.Organisations[index]!["name"], Id = (string?)StandIns.Data.Organisations[index]!["id"],
    };

    [Fact]
    public async Task LoginNegotiatesTheVersionAndSignsInWithTheSystemSuffix()
    {
        await using var vcd = await StandIns.StartVcd(WithVersions("32.0", "33.0", "36.0"));

        var client = SignIn(vcd);

        // Of 32.0, 33.0 and 36.0 the client picks 33.0. MQTT still counts as supported because
        // 36.0 is offered, whereas with only 33.0 and 34.0 it is not.
        Assert.Equal("33.0", client.VcdApiVersion);
        Assert.True(client.IsMqttSupported);
        Assert.Empty(client.GetUiPlugins());
    }

    [Fact]
    public async Task LoginFailsWithAWrongPassword()
    {
        await using var vcd = await StandIns.StartVcd(StandIns.Vcd);

        Assert.Throws<AuthenticationException>(() => SignIn(vcd, password: "wrong"));
    }

    [Fact]
    public async Task LoginRefusesAServerWhoseCertificateIsNotTrusted()
    {
        await using var trusted = await StandIns.StartVcd(StandIns.Vcd);
        // Signing in to a server with the shared certificate succeeds first, so the later failure
        // comes from the certificate alone.
        SignIn(trusted);
        using var key = RSA.Create(2048);
        // A fresh self-signed certificate valid from yesterday to tomorrow, so only trust can make
        // the sign-in fail, not dates.
        using var certificate = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        await using var untrusted = await StandIns.StartVcd(StandIns.Vcd, certificate);

        Assert.Throws<Exception>(() => SignIn(untrusted));
    }

    [Fact]
    public async Task AGetThatIgnoresErrorsReturnsTheFailedResponse()
    {
        await using var vcd = await StandIns.StartVcd(StandIns.Vcd);
        // Used without Login, so the API version must be set by hand before any request.
        var client = new VcdOpenApiXmlRestClient($"https://127.0.0.1:{vcd.Port()}", new VcdAuthenticator(Settings(vcd)));
        client.SetApiVersion(new Version(33, 0));

        // Passing true returns the 404 response; without it the same GET throws
        // InvalidOperationException.
        Assert.Equal(HttpStatusCode.NotFound, client.Get<object>(new RestRequest("cloudapi/extensions/ui/unknown"), true).StatusCode);
        Assert.Throws<InvalidOperationException>(() => client.Get<object>(new RestRequest("cloudapi/extensions/ui/unknown")));
    }

    [Fact]
    public async Task LoginRefusesAServerWhoseHighestVersionIsBelow33()
    {
        await using var vcd = await StandIns.StartVcd(WithVersions("31.0", "32.0"));

        Assert.Throws<ArgumentOutOfRangeException>(() => SignIn(vcd));
    }

    [Fact]
    public async Task UiPluginAddGetListPutDelete()
    {
        await using var vcd = await StandIns.StartVcd(StandIns.Vcd);
        var client = SignIn(vcd);

        var added = client.AddUiPlugin(Plugin);
        // A newly added plugin reports "unavailable" and keeps the version it was posted with.
        Assert.Equal(("unavailable", "1.0.0"), (added.PluginStatus, client.GetUiPlugin(added.Id!).Version));

        var changed = Plugin.GetCopy();
        changed.Version = "2.0.0";
        // The PUT keeps the same id and replaces the version, and the list still holds one plugin.
        Assert.Equal((added.Id, "2.0.0"), (client.PutUiPlugin(added.Id!, changed).Id, client.GetUiPlugins().Single().Version));

        client.DeleteUiPlugin(added.Id!);
        Assert.Empty(client.GetUiPlugins());
        Assert.Throws<InvalidOperationException>(() => client.GetUiPlugin(added.Id!));
    }

    [Fact]
    public async Task PluginResourceUploadAndDelete()
    {
        var settings = StandIns.Vcd;
        await using var vcd = await StandIns.StartVcd(settings);
        var client = SignIn(vcd);
        var id = client.AddUiPlugin(Plugin).Id!;
        var archive = new byte[] { 80, 75, 5, 6, 1, 2, 3 };

        client.UploadUiPluginResource(id, archive);

        Assert.True(client.GetUiPlugin(id).IsPluginResourceInstalled());
        // The server stores the upload as exactly one file whose bytes equal the archive sent.
        Assert.Equal(archive, File.ReadAllBytes(Directory.GetFiles(settings.UploadFolder).Single()));

        client.DeleteUiPluginResource(id);

        Assert.False(client.GetUiPlugin(id).IsPluginResourceInstalled());
        Assert.Empty(Directory.GetFiles(settings.UploadFolder));
    }

    [Fact]
    public async Task TenantsPublishAndUnpublish()
    {
        await using var vcd = await StandIns.StartVcd(StandIns.Vcd);
        var client = SignIn(vcd);
        var id = client.AddUiPlugin(Plugin).Id!;

        // Publishing to Org One returns one tenant. Publishing to all returns Org One and Org Two.
        // Unpublishing Org One leaves Org Two, and unpublishing all leaves none.
        Assert.Equal(Org(0).Id, client.PostUiPluginPublish(id, new[] { Org(0) }).Single().Id);
        Assert.Equal(new[] { "Org One", "Org Two" }, client.PostUiPluginPublishAll(id).Select(t => t.Name));
        Assert.Equal(Org(1).Id, client.PostUiPluginUnpublish(id, new[] { Org(0) }).Single().Id);
        Assert.Equal("Org Two", client.GetUiPluginTenants(id).Single().Name);
        Assert.Empty(client.PostUiPluginUnpublishAll(id));
    }

    [Fact]
    public async Task AmqpExtensionInstallAndList()
    {
        await using var vcd = await StandIns.StartVcd(StandIns.Vcd);
        var client = SignIn(vcd);
        var extension = new VcdAmqpExtensionSettings("ixdavan", "ixdavan-ns", "ixdavan-key", "ixdavan-exchange", "/api/ixdavan/.*");
        Assert.Empty(client.GetAmqpExtensions());

        client.InstallAmqpExtension(extension);

        var record = Assert.Single(client.GetAmqpExtensions());
        // The listed record equals the settings it was installed from; Enabled comes back as the
        // string "true".
        Assert.True(extension.Equals(record));
        Assert.Equal(("ixdavan-key", "ixdavan-exchange", "true"), (record.RoutingKey, record.Exchange, record.Enabled));
    }

    [Fact]
    public async Task MqttExtensionInstallListAndApiFilter()
    {
        await using var vcd = await StandIns.StartVcd(StandIns.Vcd);
        var client = SignIn(vcd);
        var extension = new VcdMqttExtensionSettings("ixdavan", true, "Ixdavan", "1.0.0");

        var result = client.InstallMqttExtension(extension);

        // The installed extension is read back equal through the values of the returned
        // dictionary.
        Assert.Equal(extension, client.GetMqttExtensions().Values.Single());
        Assert.EndsWith("/apifilters", result.ApiFiltersUri.AbsolutePath);
        client.SetMqttPluginApiFilter(result.ApiFiltersUri, "/ixdavan/.*");
        // The Uri constructor replaces the whole path, pointing at an extension that does not
        // exist, and the client throws InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() =>
            client.SetMqttPluginApiFilter(new Uri(result.ApiFiltersUri, "/api/admin/extension/service/unknown/apifilters"), "/x"));
    }

    [Fact]
    public async Task MqttIsRefusedBelowVersion35()
    {
        // With 34.0 as the highest version, the client signs in but refuses every MQTT call.
        await using var vcd = await StandIns.StartVcd(WithVersions("33.0", "34.0"));
        var client = SignIn(vcd);

        Assert.False(client.IsMqttSupported);
        Assert.Throws<InvalidOperationException>(() => client.GetMqttExtensions());
        Assert.Throws<InvalidOperationException>(() => client.InstallMqttExtension(new VcdMqttExtensionSettings("x", true, "v", "1")));
    }

    [Fact]
    public async Task ARequestAfterTheTokenExpiredSignsInAgain()
    {
        var settings = StandIns.Vcd;
        // The token lives one second and the test waits 1.5, so the listing works only if the
        // client signs in again on its own.
        settings.TokenLifetimeSeconds = 1;
        await using var vcd = await StandIns.StartVcd(settings);
        var client = SignIn(vcd);
        client.AddUiPlugin(Plugin);

        await Task.Delay(1500);

        Assert.Single(client.GetUiPlugins());
    }
}
