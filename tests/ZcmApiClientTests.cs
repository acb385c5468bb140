using System.Security.Authentication;
using StandInServers;
using Xunit;
using ZcmApiClient;
using ZcmApiClient.DataTransferObjects;
using ZcmApiClient.Implementation;
using ZcmApiClient.Resources;

namespace QualeMex.Tests;

public class ZcmApiClientTests
{
    private static readonly Guid Alpha = Guid.Parse("0e6b3c5a-8f21-4d7e-a9b4-3c2d1e0f4a01");

    private static IZcmApiClient SignIn(int port, string password)
    {
        var client = new ZcmApiClientBuilder().Build();
        // Host and port go separately, the port as a string, unlike the VCD client's combined
        // host.
        client.Login(new ZcmApiConnectionSettings
        {
            Host = "127.0.0.1", Port = port.ToString(), UserName = StandIns.Zcm.User, Password = password,
        });
        return client;
    }

    [Fact]
    public async Task LoginAndTheFiveQueries()
    {
        await using var zcm = await StandIns.StartZcm(StandIns.Zcm);
        var client = SignIn(zcm.Port(), StandIns.Zcm.Password);

        Assert.Equal(new[] { "ZORG Alpha", "ZORG Beta" }, client.GetAllZorgs()!.Select(z => z.Name));
        Assert.Equal("ZORG Alpha", client.GetZorg(Alpha)!.Name);
        var resources = client.GetAllZorgResources(Alpha)!;
        Assert.Equal(new[] { "zvm-east", "zvm-west" }, resources.Select(r => r.CloudSiteName));
        Assert.All(resources, r => Assert.True(r.IsVcd && r.IsValidSite));
        Assert.Equal("5b0e2f4c-1d3a-4c55-9a61-2f7e8c1d0a11", resources.First().OrgId);
        Assert.Equal(new[] { "OrgVdc", "Cluster" }, client.GetResourceTypes());
        // The site is looked up by the first resource's SiteIdentifier, as a string, and resolves
        // to zvm-east on a Windows host.
        var site = client.GetCloudSite(resources.First().SiteIdentifier.ToString());
        Assert.Equal(("zvm-east", "127.0.0.1", OsType.Windows), (site.SiteName, site.HostName, site.OsType));
    }

    [Fact]
    public async Task AWrongPasswordIsRefused()
    {
        await using var zcm = await StandIns.StartZcm(StandIns.Zcm);

        Assert.Throws<AuthenticationException>(() => SignIn(zcm.Port(), "wrong"));
    }

    [Fact]
    public async Task AnUnknownIdFails()
    {
        await using var zcm = await StandIns.StartZcm(StandIns.Zcm);
        var client = SignIn(zcm.Port(), StandIns.Zcm.Password);

        // Ids absent from the data throw InvalidOperationException rather than returning null.
        Assert.Throws<InvalidOperationException>(() => client.GetZorg(Guid.NewGuid()));
        Assert.Throws<InvalidOperationException>(() => client.GetCloudSite(Guid.NewGuid().ToString()));
    }

    [Fact]
    public async Task ARequestAfterTheSessionExpiredSignsInAgain()
    {
        var settings = StandIns.Zcm;
        // The session lives one second and the test waits 1.5, so both ZORGs come back only if the
        // client signs in again.
        settings.SessionLifetimeSeconds = 1;
        await using var zcm = await StandIns.StartZcm(settings);
        var client = SignIn(zcm.Port(), settings.Password);

        await Task.Delay(1500);

        Assert.Equal(2, client.GetAllZorgs()!.Count);
    }
}
