using System.Text;
using System.Text.Json;
using Application.Core.Comm.Contracts.DeviceMux;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes.Messages;
using Ida.Server.InsightDB;
using Ida.Server.Services;
using Landanix.Contracts;
using Xunit;

namespace Backend.Tests.IdaServer;

/// <summary>
/// Messages an authenticated agent sends up: find device requests the server answers itself, and
/// chat texts it hands to the live-support services.
/// </summary>
[Collection(nameof(IdaServerCollection))]
public class DeviceMuxTests(IdaServerFixture server)
{
    [Fact]
    public async Task FindDeviceSearch_IsAnsweredWithTheDevicesFound()
    {
        using var agent = await server.ConnectAgent("dev-finder", IdaServerFixture.TokenFor("dev-finder"));
        var reply = agent.NextMux();

        agent.SendMux(DeviceMuxMessageKind.FD_MSG, """{"typ":"DeviceSearch","mode":"req","sId":0,"state":"live","dId":"dev-finder","search":"lobby"}""");

        var mux = await reply;
        Assert.Equal(DeviceMuxMessageKind.FD_MSG, mux.MessageType);
        using var json = JsonDocument.Parse(mux.Payload.Value);
        Assert.Equal("DeviceSearch", json.RootElement.GetProperty("typ").GetString());
        Assert.Equal("resp", json.RootElement.GetProperty("mode").GetString());
        var found = Assert.Single(json.RootElement.GetProperty("deviceInfoLst").EnumerateArray());
        Assert.Equal("lobby printer", found.GetProperty("dName").GetString());
    }

    [Fact]
    public async Task ChatText_IsHandedToSignalling_ForTheDevicesParticipant_AndItsAnswerGoesBack()
    {
        using var agent = await server.ConnectAgent("dev-chat", IdaServerFixture.TokenFor("dev-chat"));
        var answer = agent.Client.WaitMessageAsync(new MuxMsg().Type, 5000);
        // As the agent's XacMessageRouter sends a chat text.
        var chat = new MellerexMuxMsg { Destination = "net.dratavo.dorriro.chat" };
        chat.AddBinaryPayload(Encoding.UTF8.GetBytes("""{"id":1,"typ":"SETUP","knd":0,"body":{}}"""));

        agent.Client.Send(chat);

        var reply = Assert.IsType<MuxMsg>(await answer);
        Assert.Equal("net.dratavo.dorriro.chat", reply.Destination);
        Assert.StartsWith("refused: ", Encoding.UTF8.GetString(reply.Payload.ToArray()));
        Assert.Contains("""{"id":1,"typ":"SETUP","knd":0,"body":{}}""", server.ChatTexts);
        Assert.Contains("dev-chat", server.Participants);
    }

    [Fact]
    public void ConfigSync_BuiltForADevice_ComparesBatteryStatusBeforeChangesAreApplied()
    {
        var msg = new ConfigSyncMessage("dev-sync", [Guid.NewGuid()], "bat-1");

        Assert.False(msg.HasBatteryStatusChanged(new Dictionary<string, BatteryDecommissionStatus>()));
        Assert.True(msg.HasBatteryStatusChanged(new Dictionary<string, BatteryDecommissionStatus> { ["bat-1"] = default }));
    }

    [Fact]
    public void WifiInfo_ReadFromCookedData_KeepsItsStartTime()
    {
        using var stream = new MemoryStream();
        using (var writer = new DratavoStreamWriter(stream))
        {
            writer.Write(1_700_000_000_000L);
            writer.Write((short)1);
            writer.Write("lobby");
            writer.Write(new byte[6]);
            writer.Write(false);
            writer.Write((byte)2);
        }
        stream.Position = 0;

        Assert.Equal(1_700_000_000_000L, WifiInfo.Deserialize(new DratavoStreamReader(stream)).GetTime(0));
    }
}
