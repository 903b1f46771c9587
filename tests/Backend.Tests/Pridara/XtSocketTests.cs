using System.Collections.Concurrent;
using Dratavo.XTSocket;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Transform.Interfaces;
using Dratavo.XTSocket.Transform.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Backend.Tests.Pridara;

public class XtSocketTests
{
    private sealed class BatteryFeature(ITransmitter transmitter) : IFeature
    {
        public override object GetData(Request request) => request.key switch
        {
            "level" => 42,
            "name" => "pack-1",
            _ => throw new Exception("not valid request")
        };

        public override void StartEvent(List<string> features) => transmitter.SendEvent("charging", true);
    }

    private sealed class Listener : XTSockListener
    {
        public readonly TaskCompletionSource<(string From, XTSResponse Data)> Event = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public void OnEvent(string from, XTSResponse data) => Event.TrySetResult((from, data));

        public void OnMessage(string from, XTSResponse message)
        {
        }

        public void OnDisconnected(string packageName)
        {
        }
    }

    private static async Task<IHost> StartProducer(string programId)
    {
        var host = new HostBuilder().ConfigureServices(services =>
            services.AddXtSockProducerServices(socket =>
            {
                socket.AddIFeature<BatteryFeature>();
                var plugin = new Plugin(["SB"], "TestBattery");
                plugin.EventTopic("charging", "charging");
                plugin.NonDisplayTopic("level", "level", DataType.Integer, new NonDisplayTopicSettings(5));
                socket.AdvertisePlugins([plugin]);
                socket.AddSocketDetails(new SocketConfig(programId, "linux", "testbattery"));
            })).Build();
        await host.StartAsync();
        // The producer binds and listens on its socket in its background run, which goes on after StartAsync
        // returns (late on a loaded machine): wait until it answers discovery.
        var consumer = Consumer();
        for (var i = 0; i < 600 && !(await consumer.DiscoverAsync()).Any(s => s.ProgramId == programId); i++)
            await Task.Delay(50);
        return host;
    }

    private static IXtSocket Consumer() =>
        new ServiceCollection().AddLogging().AddXtSockConsumerServices().BuildServiceProvider().GetRequiredService<IXtSocket>();

    [Fact]
    public async Task ProducerAndConsumer_DiscoverEachOther_ExchangeRequestAndEvent()
    {
        var programId = "test.b18." + Guid.NewGuid().ToString("N");
        using var producer = await StartProducer(programId);
        try
        {
            var consumer = Consumer();
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));

            var found = await consumer.DiscoverAsync("linux", "testbattery", cts.Token);
            var socket = Assert.Single(found, s => s.ProgramId == programId);
            Assert.Contains("TestBattery", socket.GetSchema());

            var ipc = await consumer.ConnectAsync(programId, cancellationToken: cts.Token);
            Assert.NotNull(ipc);

            var data = await ipc.RequestDataAsync([new Request("level"), new Request("name"), new Request("bad")], cts.Token);
            Assert.Equal(42, (int)data["level"].GetValue());
            Assert.Equal("pack-1", data["name"].value);
            Assert.Equal("not valid request", data["bad"].error);

            var listener = new Listener();
            await ipc.RegisterXtsListenerAsync(listener, ["charging"], cts.Token);
            var evt = await listener.Event.Task.WaitAsync(cts.Token);
            Assert.Equal(programId, evt.From);
            Assert.Equal("charging", evt.Data.key);
            Assert.True((bool)evt.Data.GetValue());

            ipc.Disconnect();
            Assert.False(ipc.IsConnected());
        }
        finally
        {
            await producer.StopAsync();
        }

        Assert.False(File.Exists("/tmp/net.dratavo." + programId));
    }

    [Fact]
    public async Task Discover_FiltersByTargetAndType()
    {
        var programId = "test.b18." + Guid.NewGuid().ToString("N");
        using var producer = await StartProducer(programId);
        try
        {
            var found = await Consumer().DiscoverAsync("windows", "testbattery", CancellationToken.None);
            Assert.DoesNotContain(found, s => s.ProgramId == programId);
        }
        finally
        {
            await producer.StopAsync();
        }
    }

    [Fact]
    public async Task Connect_ToMissingProducer_ReturnsNull()
    {
        var ipc = await Consumer().ConnectAsync("test.b18.missing." + Guid.NewGuid().ToString("N"));
        Assert.Null(ipc);
    }
}
