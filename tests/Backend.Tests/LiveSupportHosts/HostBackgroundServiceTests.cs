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

namespace Backend.Tests.LiveSupportHosts;

[Collection(HostServicesCollection.Name)]
public class HostBackgroundServiceTests
{
    internal static ISignalingServerInfoProvider Server(SignalingServerType type)
    {
        var server = Fake<ISignalingServerInfoProvider>.Create();
        server.On["get_ServerType"] = _ => type;
        return server.Object;
    }

    /// <summary>Starts the service, waits until done (at most 2 s), then stops it.</summary>
    internal static async Task RunUntil(IHostedService service, Func<bool> done)
    {
        await service.StartAsync(CancellationToken.None);
        try
        {
            for (var i = 0; i < 100 && !done(); i++)
            {
                await Task.Delay(20);
            }
        }
        finally
        {
            await service.StopAsync(CancellationToken.None);
            (service as IDisposable)?.Dispose();
        }
    }

    /// <summary>Runs 026's hosted service of that name, as AddSupportRequestDependency registers it, over the given fakes.</summary>
    private static async Task RunSupportRequestService(string name, SignalingServerType type, Action<IServiceCollection> fakes, Func<bool> done)
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSupportRequestDependency("Server=127.0.0.1");
        services.AddSingleton(Server(type));
        fakes(services);
        await using var provider = services.BuildServiceProvider();
        var descriptor = services.Single(d => d.ServiceType == typeof(IHostedService) && d.ImplementationType?.Name == name);

        await RunUntil((IHostedService)ActivatorUtilities.CreateInstance(provider, descriptor.ImplementationType), done);
    }

    [Fact]
    public async Task SupportRequestTimeoutServiceClosesTimedOutRequestsInBatchesOnXds()
    {
        var requests = Fake<ISupportRequestService>.Create();
        var closed = new Queue<int>([500, 3]);
        requests.On[nameof(ISupportRequestService.CloseTimedOutRequests)] = _ => Task.FromResult(closed.Count > 0 ? closed.Dequeue() : 0);

        await RunSupportRequestService("SupportRequestTimeoutService", SignalingServerType.Xds, s => s.AddSingleton(requests.Object),
            () => requests.CallsTo(nameof(ISupportRequestService.CloseTimedOutRequests)).Count >= 2);

        var calls = requests.CallsTo(nameof(ISupportRequestService.CloseTimedOutRequests));
        Assert.Equal(2, calls.Count);
        Assert.All(calls, args => Assert.Equal(500, (int?)args[0]));
    }

    [Fact]
    public async Task SupportRequestTimeoutServiceDoesNothingOnAnotherServerType()
    {
        var requests = Fake<ISupportRequestService>.Create();

        await RunSupportRequestService("SupportRequestTimeoutService", SignalingServerType.Landanix, s => s.AddSingleton(requests.Object), () => false);

        Assert.Empty(requests.Calls);
    }

    [Fact]
    public async Task AutoAssignmentServiceRunsARoundWhenAssignmentEventsArePending()
    {
        var assignment = Fake<ISupportRequestAutoAssignmentService>.Create();
        var pending = 1;
        assignment.On[nameof(ISupportRequestAutoAssignmentService.GotAutoAssignmentEvents)] = _ => Interlocked.Exchange(ref pending, 0) == 1;

        await RunSupportRequestService("AutoAssignmentBackgroundService", SignalingServerType.Xds, s => s.AddSingleton(assignment.Object),
            () => assignment.CallsTo(nameof(ISupportRequestAutoAssignmentService.RunAutoAssignment)).Count > 0);

        Assert.Single(assignment.CallsTo(nameof(ISupportRequestAutoAssignmentService.RunAutoAssignment)));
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

    [Fact]
    public async Task RoomTimeoutServiceSchedulesARoomOnceWhileItsRemovalRuns()
    {
        var rooms = Fake<IRoomService>.Create();
        rooms.On[nameof(IRoomService.ScheduleRemovalOfInactiveRoom)] = _ => new TaskCompletionSource().Task;
        var data = Fake<IRoomDataProvider>.Create();
        data.On[nameof(IRoomDataProvider.GetAllInactiveAsync)] = _ => Task.FromResult<IEnumerable<RoomData>>([new RoomData { Id = Guid.Empty }]);
        // The room stays due, so the passes follow each other at once, 50 times.
        var passes = 0;
        data.On[nameof(IRoomDataProvider.GetNextInactiveAsync)] = _ => Task.FromResult<DateTime?>(++passes < 50 ? DateTime.MinValue : null);
        var service = new RoomTimeoutBackgroundService(rooms.Object, data.Object, NullLogger<RoomTimeoutBackgroundService>.Instance,
            Server(SignalingServerType.Xds), null);

        await RunUntil(service, () => rooms.CallsTo(nameof(IRoomService.ScheduleRemovalOfInactiveRoom)).Count > 1);

        Assert.Single(rooms.CallsTo(nameof(IRoomService.ScheduleRemovalOfInactiveRoom)));
    }
}
