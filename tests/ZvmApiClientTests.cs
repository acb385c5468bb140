using System.Net;
using System.Net.Sockets;
using StandInServers;
using Xunit;
using ZvmApiClient.Contracts;

namespace QualeMex.Tests;

public class ZvmApiClientTests
{
    private readonly IZvmApiClient _client = new ZvmApiClient.Implementation.ZvmApiClient();

    [Fact]
    public async Task ARunningManagerAnswers()
    {
        await using var zvm = await StandIns.StartZvm();

        Assert.True(_client.CheckZvmConnection($"https://127.0.0.1:{zvm.Port()}"));
    }

    [Fact]
    public void AnAddressWhereNothingListensDoesNot()
    {
        // Takes a free loopback port from the OS and releases it at once, so nothing listens there
        // for the check.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        Assert.False(_client.CheckZvmConnection($"https://127.0.0.1:{port}"));
    }
}
