using Dratavo.XTSocket;
using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json.Linq;
using Panasonic.Toughbook.DeviceManagement;
using PanasonicSocket;
using Xunit;

namespace Backend.Tests.DesktopApps;

// The Panasonic plug-in (007) as the program builds it (AddPanasonicSocketServices), answering a consumer
// over the XT socket; the vendor SDK stand-in reads one battery from a power-supply folder made here.
[Collection("PanasonicSocket")]
public class PanasonicSocketTests
{
    private sealed class Caller(string name) : ICallerInfo
    {
        public string Name(int processId) => name;
    }

    private static async Task<IHost> StartPlugin(string caller)
    {
        var host = Host.CreateDefaultBuilder().ConfigureServices(services =>
        {
            services.AddSingleton<ICallerInfo>(new Caller(caller));
            services.AddPanasonicSocketServices(true);
        }).Build();
        await host.StartAsync();
        // The producer binds and listens on its socket in a background run that goes on after StartAsync
        // returns (late on a loaded machine): wait until it answers discovery.
        var consumer = Consumer();
        for (var i = 0; i < 600 && !(await consumer.DiscoverAsync()).Any(s => s.ProgramId == "windows.smartbattery.panasonic"); i++)
            await Task.Delay(50);
        return host;
    }

    private static IXtSocket Consumer() =>
        new ServiceCollection().AddLogging().AddXtSockConsumerServices().BuildServiceProvider().GetRequiredService<IXtSocket>();

    private sealed class Listener : XTSockListener
    {
        public readonly TaskCompletionSource<XTSResponse> Event = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public void OnEvent(string from, XTSResponse data) => Event.TrySetResult(data);
        public void OnMessage(string from, XTSResponse message) { }
        public void OnDisconnected(string packageName) { }
    }

    [Fact]
    public async Task BatteryInfoRequest_IsAnsweredWithSdkData_AndConnectedEventIsRaised()
    {
        var root = Directory.CreateTempSubdirectory("b20-power-").FullName;
        var bat = Directory.CreateDirectory(Path.Combine(root, "BAT0")).FullName;
        File.WriteAllText(Path.Combine(bat, "serial_number"), "SN-77\n");
        File.WriteAllText(Path.Combine(bat, "energy_full_design"), "50000000");
        File.WriteAllText(Path.Combine(bat, "energy_full"), "40000000");
        File.WriteAllText(Path.Combine(bat, "energy_now"), "10000000");
        File.WriteAllText(Path.Combine(bat, "cycle_count"), "12");
        DeviceManager.PowerSupplyRoot = root;
        PanasonicSocket.Program.IsSmartBattery = true;

        using var host = await StartPlugin("PRIDARA.Service");
        try
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            var ipc = await Consumer().ConnectAsync("windows.smartbattery.panasonic", cancellationToken: cts.Token);
            Assert.NotNull(ipc);

            var data = await ipc.RequestDataAsync([new Request("btyInfo"), new Request("mfg")], cts.Token);
            var battery = Assert.Single(JArray.Parse(data["btyInfo"].value));
            Assert.Equal("SN-77", (string)battery["id"]);
            Assert.Equal(50000, (int)battery["ratedCap"]);
            Assert.Equal(40000, (int)battery["curCap"]);
            Assert.Equal(10000, (int)battery["curChrg"]);
            Assert.Equal(25, (int)battery["remain"]);
            Assert.Equal(80, (int)battery["hlthPcnt"]);
            Assert.Equal(12, (int)battery["cycCnt"]);
            Assert.Equal("pan01", data["mfg"].value);

            var listener = new Listener();
            await ipc.RegisterXtsListenerAsync(listener, ["IsDorriroConnected"], cts.Token);
            var evt = await listener.Event.Task.WaitAsync(cts.Token);
            Assert.Equal("IsDorriroConnected", evt.key);
            Assert.True((bool)evt.GetValue());
            ipc.Disconnect();
        }
        finally
        {
            await host.StopAsync();
            Directory.Delete(root, true);
        }
    }

    [Fact]
    public async Task OtherClient_GetsNotConnectedEvent_AndUnknownKeyIsAnError()
    {
        using var host = await StartPlugin("SomeOtherApp");
        try
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            var ipc = await Consumer().ConnectAsync("windows.smartbattery.panasonic", cancellationToken: cts.Token);
            Assert.NotNull(ipc);

            var data = await ipc.RequestDataAsync([new Request("nope")], cts.Token);
            Assert.Equal("not valid request", data["nope"].error);

            var listener = new Listener();
            await ipc.RegisterXtsListenerAsync(listener, ["IsDorriroConnected"], cts.Token);
            Assert.False((bool)(await listener.Event.Task.WaitAsync(cts.Token)).GetValue());
            ipc.Disconnect();
        }
        finally
        {
            await host.StopAsync();
        }
    }
}
