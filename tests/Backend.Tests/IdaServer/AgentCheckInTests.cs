using System.Reflection;
using Application.Core.Comm.Contracts.DeviceConnect;
using Application.Core.Comm.Contracts.DeviceMux;
using Backend.Tests.CommConnections;
using Ida.Server;
using Ida.Server.Common;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace Backend.Tests.IdaServer;

/// <summary>
/// Agents connect to the server's comm port and check in with the token the console issued them.
/// </summary>
[Collection(nameof(IdaServerCollection))]
public class AgentCheckInTests(IdaServerFixture server)
{
    [Fact]
    public async Task AgentCheckingInWithItsToken_IsAuthenticated()
    {
        using var agent = await server.ConnectAgent("dev-checkin", IdaServerFixture.TokenFor("dev-checkin"));

        // What the agent's DeviceConnectMessageReceivedCommand reads from the reply.
        Assert.NotNull(agent.Reply);
        Assert.Equal(ErrorKind.OK, agent.Reply.Error);
        var context = DeviceContextManager.FromDeviceId("dev-checkin");
        Assert.True(context.IsValidated);
        Assert.True(context.Connection.IsAuthenticated);
    }

    [Fact]
    public async Task ConnectWithoutAToken_IsAnsweredUnauthorized()
    {
        using var agent = await server.ConnectAgent("dev-tokenless");

        var reply = await agent.Connect($$"""{"build":{{IdaServerFixture.AgentBuild}},"osId":2,"hasDevInfo":false}""");

        Assert.NotNull(reply);
        Assert.Equal(ErrorKind.UNAUTHORIZED, reply.Error);
    }

    [Fact]
    public async Task ConnectFlaggingDeviceInfoWithoutIt_IsStillAnswered()
    {
        using var agent = await server.ConnectAgent("dev-noinfo");

        var reply = await agent.Connect($$"""{"build":{{IdaServerFixture.AgentBuild}},"osId":2,"token":"{{IdaServerFixture.TokenFor("dev-noinfo")}}","hasDevInfo":true}""");

        Assert.NotNull(reply);
        Assert.Equal(ErrorKind.OK, reply.Error);
        Assert.False(reply.DevInfoInserted);
    }

    [Fact]
    public async Task NewPulseInterval_LeavesAnUnparsableAppConfigAsItIs()
    {
        var dir = Directory.CreateTempSubdirectory("ida-appconfig-").FullName;
        var file = Path.Combine(dir, "appconfig.json");
        const string Text = """{"agent_server":{"pulse_interval":"1800"} "landanix_instance_id":"1"}""";
        File.WriteAllText(file, Text);
        var section = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["agent_server:pulse_interval"] = "1800" }).Build().GetSection("agent_server");
        var update = typeof(LandanixStatusService).GetMethod("UpdatePulseIntervalAsync", BindingFlags.NonPublic | BindingFlags.Instance);

        await (Task)update.Invoke(new LandanixStatusService(), [section, 600, dir, CancellationToken.None]);

        Assert.Equal(Text, File.ReadAllText(file));
        Directory.Delete(dir, true);
    }

    [Fact]
    public async Task ConnectionThatDoesNotCheckIn_IsDroppedAfterTheAuthTimeout()
    {
        using var agent = await server.ConnectAgent("dev-silent");

        // auth_timeout is 1000 ms here; the connections are checked every second.
        Assert.False(await CommPeers.WaitFor(() => agent.IsConnected, connected => !connected));
    }

    [Fact]
    public async Task TokenOfAnotherDevice_IsRefused_AndTheNextMessageDropsTheConnection()
    {
        using var agent = await server.ConnectAgent("dev-thief", IdaServerFixture.TokenFor("dev-owner"));

        Assert.Equal(ErrorKind.UNAUTHORIZED, agent.Reply.Error);
        Assert.False(DeviceContextManager.FromDeviceId("dev-thief").IsValidated);
        agent.SendMux(DeviceMuxMessageKind.FD_MSG, """{"typ":"DeviceSearch","mode":"req","sId":0,"dId":"dev-thief","searchText":"a"}""");
        Assert.False(await CommPeers.WaitFor(() => agent.IsConnected, connected => !connected));
    }

    [Fact]
    public async Task SecondConnectionOfADevice_ReplacesTheFirstOnlyWhenAuthenticated()
    {
        using var first = await server.ConnectAgent("dev-twice", IdaServerFixture.TokenFor("dev-twice"));
        using var unauthenticated = await server.ConnectAgent("dev-twice", "not a token");

        Assert.Equal(ErrorKind.UNAUTHORIZED, unauthenticated.Reply.Error);
        Assert.True(DeviceContextManager.FromDeviceId("dev-twice").IsValidated);
        Assert.True(first.IsConnected);

        using var second = await server.ConnectAgent("dev-twice", IdaServerFixture.TokenFor("dev-twice"));

        Assert.Equal(ErrorKind.OK, second.Reply.Error);
        Assert.False(await CommPeers.WaitFor(() => first.IsConnected, connected => !connected));
        Assert.True(second.IsConnected);
    }

    [Fact]
    public async Task MessageNamingAnotherDevice_DropsTheConnection()
    {
        using var agent = await server.ConnectAgent("dev-a", IdaServerFixture.TokenFor("dev-a"));

        // Its own id in other letter case is its own.
        agent.Client.Send(new SmartInfoMessage { DeviceId = "DEV-A", InputJson = "{}", PackageName = "p" });
        var reply = agent.NextMux();
        agent.SendMux(DeviceMuxMessageKind.FD_MSG, """{"typ":"DeviceSearch","mode":"req","sId":0,"dId":"dev-a","search":"x"}""");
        Assert.NotNull(await reply);

        agent.Client.Send(new SmartInfoMessage { DeviceId = "dev-b", InputJson = "{}", PackageName = "p" });

        Assert.False(await CommPeers.WaitFor(() => agent.IsConnected, connected => !connected));
    }
}
