using Backend.Tests.Rooms;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Services;
using Dratavo.DorriRo.LiveSupport.RoomService.Host.Common.BackgroundServices;
using Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Abstractions;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Host.Common;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Backend.Tests.LiveSupportHosts2;

public class HostBackgroundServiceTests
{
    private static ISignalingServerInfoProvider Server(SignalingServerType type)
    {
        var server = Fake<ISignalingServerInfoProvider>.Create();
        server.On["get_ServerType"] = _ => type;
        return server.Object;
    }

    private static async Task RunUntil(IHostedService service, Func<bool> done)
    {
        await service.StartAsync(CancellationToken.None);
        for (var i = 0; i < 100 && !done(); i++)
        {
            await Task.Delay(20);
        }
        await service.StopAsync(CancellationToken.None);
    }

    [Theory]
    [InlineData(SignalingServerType.XDS, 2)]
    [InlineData(SignalingServerType.LANDANIX, 0)]
    public async Task SupportRequestTimeoutServiceClosesTimedOutRequestsInBatchesOnXdsOnly(SignalingServerType type, int expectedCalls)
    {
        var requests = Fake<ISupportRequestService>.Create();
        var closed = new Queue<int>([500, 3]);
        requests.On[nameof(ISupportRequestService.CloseTimedOutRequests)] = _ => Task.FromResult(closed.Count > 0 ? closed.Dequeue() : 0);
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSupportRequestDependency("Server=127.0.0.1");
        services.AddSingleton(requests.Object);
        services.AddSingleton(Server(type));
        var provider = services.BuildServiceProvider();
        var descriptor = services.Single(d => d.ServiceType == typeof(IHostedService) && d.ImplementationType?.Name == "SupportRequestTimeoutService");
        var service = (IHostedService)ActivatorUtilities.CreateInstance(provider, descriptor.ImplementationType);

        await RunUntil(service, () => requests.CallsTo(nameof(ISupportRequestService.CloseTimedOutRequests)).Count >= 2);

        var calls = requests.CallsTo(nameof(ISupportRequestService.CloseTimedOutRequests));
        Assert.Equal(expectedCalls, calls.Count);
        Assert.All(calls, args => Assert.Equal(500, (int?)args[0]));
    }

    [Fact]
    public async Task RoomTimeoutServiceSchedulesRemovalOfInactiveRoomsOnXds()
    {
        var rooms = Fake<IRoomService>.Create();
        var data = Fake<IRoomDataProvider>.Create();
        var inactive = new RoomData { Id = Guid.NewGuid() };
        data.On[nameof(IRoomDataProvider.GetAllInactiveAsync)] = _ => Task.FromResult<IEnumerable<RoomData>>([inactive]);
        var service = new RoomTimeoutBackgroundService(rooms.Object, data.Object, NullLogger<RoomTimeoutBackgroundService>.Instance,
            Server(SignalingServerType.Xds), null);

        await RunUntil(service, () => rooms.CallsTo(nameof(IRoomService.ScheduleRemovalOfInactiveRoom)).Count > 0);

        var removed = Assert.Single(rooms.CallsTo(nameof(IRoomService.ScheduleRemovalOfInactiveRoom)));
        Assert.Equal(inactive.Id, removed[0]);
        Assert.Equal(15 * 60000, Assert.Single(data.CallsTo(nameof(IRoomDataProvider.GetAllInactiveAsync)))[0]);
    }
}
