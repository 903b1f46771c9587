using System.Net;
using System.Net.Sockets;
using Backend.Tests.SelfHost;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.Database.Access.RawData;
using Dratavo.DorriRo.LocationService.Database.Access.ServiceHealth;
using Dratavo.DorriRo.LocationService.Database.Access.Settings;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Contracts.FindDevice;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.LocationService.Framework.Core.Caching;
using Dratavo.DorriRo.LocationService.Framework.Geometry;
using Dratavo.DorriRo.LocationService.Hosting.Client;
using Dratavo.DorriRo.LocationService.Hosting.Server;
using Dratavo.DorriRo.LocationService.Hosting.Server.Comm;
using Dratavo.MobiControl.DataTypes;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Backend.Tests.LocationServer;

// The test registers its live-view service in ServiceChannelFactory's process-wide registry, which other
// tests' services (e.g. Insight's LiveViewService) replace when built in parallel: it runs alone.
[Collection(Name)]
public class LocationServerCommTests
{
    internal const string Name = "Location server comm";

    // Fake of the ServiceInstances table: one primary server on loopback.
    private sealed class FakeServiceInstances(int port) : IServiceInstanceRepository
    {
        public List<(int ServerId, bool IsOnline)> Updates { get; } = [];
        public Task UpdateStatus(int serverId, bool isOnline, int updateFrequency, CancellationToken cancellationToken = default)
        {
            lock (Updates) Updates.Add((serverId, isOnline));
            return Task.CompletedTask;
        }
        public Task<IList<ServiceInstance>> GetServers() => Task.FromResult<IList<ServiceInstance>>(
        [
            new ServiceInstance { Id = 1, IsOnline = true, IsPrimary = true, Dnses = [new ServiceInstanceDns { ServiceInstanceId = 1, HostName = "127.0.0.1", Port = port }] },
        ]);
        public Task<IList<ServiceInstanceHistory>> GetHistory(DateTime from, DateTime to, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<ServiceInstanceHistory> GetHistory(Guid locationId, DateTime at, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task UpdateDnses(int serverId, IList<ServiceInstanceDns> dnses, CancellationToken cancellationToken = default) => Task.CompletedTask;
        public Task MakeServiceInstancePrimary(int serverId, CancellationToken token) => Task.CompletedTask;
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public async Task Server_listens_on_its_comm_port_and_a_client_connects_registers_and_gets_a_live_view_event_routed_to_it()
    {
        int port = FreePort();
        var repository = new FakeServiceInstances(port);
        IConfiguration config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["CommConfiguration:Ports:0"] = port.ToString(),
            ["CommConfiguration:ServerId"] = "1",
            ["EventProcessingSettings:DeviceArrivedEvent:FilteringPipelineCachingConfig:CacheExpirationRandomOffsetSeconds"] = "1",
            ["ClientConfiguration:UseSsl"] = "false",
            // Data access objects are built (never opened) from these; SQL Server is not needed to register.
            ["ConnectionStrings:LocationService"] = "Server=127.0.0.1;Database=none",
            ["ConnectionStrings:InsightCookDatabaseConnection"] = "Server=127.0.0.1;Database=none",
            ["ConnectionStrings:SystemDatabaseConnection"] = "Server=127.0.0.1;Database=none",
            ["ClientConfiguration:SecureConnectionOnly"] = "false",
        }).Build();

        var serverServices = new ServiceCollection();
        serverServices.AddLogging();
        serverServices.AddSingleton<IHostApplicationLifetime, Microsoft.Extensions.Hosting.Internal.ApplicationLifetime>();
        serverServices.AddSingleton(config);
        serverServices.AddLocationServer(config);
        serverServices.AddSingleton<IServiceInstanceRepository>(repository);
        // The position stores the processed-event handlers write to (SQL Server).
        serverServices.AddSingleton(FakeOf.Create<IRawPositionRepository>());
        serverServices.AddSingleton(FakeOf.Create<ILastKnownPositionRepository>());
        serverServices.AddSingleton(FakeOf.Create<IFilterSettingsRepository>());
        await using var serverProvider = serverServices.BuildServiceProvider();
        // Only the comm server is started; the other hosted services need SQL Server.
        var server = ActivatorUtilities.CreateInstance<Dratavo.DorriRo.LocationService.Hosting.Server.LocationServer>(serverProvider);

        var clientServices = new ServiceCollection();
        clientServices.AddLogging();
        clientServices.AddSingleton<IHostApplicationLifetime, Microsoft.Extensions.Hosting.Internal.ApplicationLifetime>();
        clientServices.AddInMemoryCache();
        clientServices.AddLocationServiceClient(config, ServerType.Primary);
        clientServices.AddSingleton<IServiceInstanceRepository>(repository);
        // Not disposed: the client's disconnect handler (async void) can still run after the server stops and waits on
        // the client's semaphore, which disposing the provider would dispose under it.
        var clientProvider = clientServices.BuildServiceProvider();
        var client = clientProvider.GetRequiredService<ILocationServiceClient>();
        var clientHost = clientProvider.GetServices<IHostedService>().Single();

        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        await server.StartAsync(cts.Token);
        try
        {
            // ExecuteAsync runs in the background: wait until the comm port accepts connections.
            while (true)
            {
                using var probe = new TcpClient();
                try
                {
                    await probe.ConnectAsync(IPAddress.Loopback, port, cts.Token);
                    break;
                }
                catch (SocketException)
                {
                    if (server.ExecuteTask is { IsFaulted: true } failed) await failed;
                    await Task.Delay(100, cts.Token);
                }
            }

            await clientHost.StartAsync(cts.Token);
            while (!client.IsConnected)
            {
                await Task.Delay(100, cts.Token);
            }

            Assert.True(client.IsConnected);
            // The server keeps the registered connection, so events can be pushed back to this client.
            var channels = serverProvider.GetRequiredService<IServerChannelManager>();
            Assert.NotNull(channels.GetService<IFindDeviceIndoorService>(client.ClientId));
            Assert.Null(channels.GetService<IFindDeviceIndoorService>(new LocationServiceClientId(Guid.NewGuid(), ServerType.Primary)));
            Assert.Contains((1, true), repository.Updates);

            // The client's live-view service, registered as the live-view client registers it.
            var pushed = new TaskCompletionSource<LiveViewPositionUpdate>(TaskCreationOptions.RunContinuationsAsynchronously);
            ServiceChannelFactory.RegisterService(FakeOf.Create<ILiveViewIndoorService>(("ProcessUpdate", (_, a) =>
            {
                pushed.TrySetResult((LiveViewPositionUpdate)a[0]);
                return Task.FromResult<IList<int>>([]);
            })), false, c => c.EnsureClientConnection());
            var tracker = await client.GetService<ILiveViewSessionTracker>();
            Assert.Empty((await tracker.StartSession(new LiveViewLocationFilter { SessionId = 7, ClientId = client.ClientId, DeviceIds = ["mc-1"] })).Positions);

            // A processed position of that device goes through the server's queue to the client's session.
            var processor = serverProvider.GetServices<IHostedService>().Single(s => s.GetType().Name.StartsWith("BatchProcessor"));
            await processor.StartAsync(cts.Token);
            var floor = Guid.NewGuid();
            var device = new Device("00:11:22:33:44:55", new TimedPoint2DF(new Point2DF(0.5f, 0.5f)), new GpsCoordinate(43.6, -79.6)) { McDeviceId = "mc-1", InternalFloorId = floor, DeviceId = 5 };
            await serverProvider.GetRequiredService<IEventPublisher<DeviceProcessedEvent>>().Publish(
                new DeviceProcessedEvent(device, DateTime.UtcNow, DeviceTransitionType.None, device, null));
            var update = await pushed.Task.WaitAsync(cts.Token);
            Assert.Equal([7], update.SessionIds);
            Assert.Equal(("mc-1", floor, 43.6), (update.Position.McDeviceId, update.Position.LocationId, update.Position.Latitude));
            await processor.StopAsync(CancellationToken.None);
        }
        finally
        {
            // The client stops first, also when the test fails: one left running reconnects to this port for the rest of
            // the run, and its connect handler (async void) throws past the test host on a server that refuses it.
            await clientHost.StopAsync(CancellationToken.None);
            await server.StopAsync(CancellationToken.None);
        }
    }

    [Fact]
    public async Task Stopping_the_server_ends_its_status_loop_so_offline_is_the_last_status_written()
    {
        var repository = new FakeServiceInstances(0);
        IConfiguration config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["CommConfiguration:ServerId"] = "1",
            ["EventProcessingSettings:DeviceArrivedEvent:FilteringPipelineCachingConfig:CacheExpirationRandomOffsetSeconds"] = "1",
            ["ConnectionStrings:LocationService"] = "Server=127.0.0.1;Database=none",
            ["ConnectionStrings:InsightCookDatabaseConnection"] = "Server=127.0.0.1;Database=none",
            ["ConnectionStrings:SystemDatabaseConnection"] = "Server=127.0.0.1;Database=none",
        }).Build();
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton<IHostApplicationLifetime, Microsoft.Extensions.Hosting.Internal.ApplicationLifetime>();
        services.AddSingleton(config);
        services.AddLocationServer(config);
        services.AddSingleton<IServiceInstanceRepository>(repository);
        // No port is opened: the comm server is a fake.
        services.AddSingleton(FakeOf.Create<ICommServer>());
        await using var provider = services.BuildServiceProvider();
        var server = ActivatorUtilities.CreateInstance<Dratavo.DorriRo.LocationService.Hosting.Server.LocationServer>(provider);

        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        await server.StartAsync(cts.Token);
        while (true)
        {
            lock (repository.Updates) if (repository.Updates.Contains((1, true))) break;
            if (server.ExecuteTask is { IsFaulted: true } failed) await failed;
            await Task.Delay(50, cts.Token);
        }
        await server.StopAsync(CancellationToken.None);

        Assert.True(server.ExecuteTask.IsCompleted);
        Assert.Equal((1, false), repository.Updates[^1]);
    }

    [Fact]
    public async Task A_certificate_named_by_thumbprint_alone_is_looked_up_in_the_default_store_and_the_server_starts()
    {
        var repository = new FakeServiceInstances(0);
        // No store location or name: no certificate has this thumbprint, so the server runs without SSL.
        IConfiguration config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["CommConfiguration:Ports:0"] = FreePort().ToString(),
            ["CommConfiguration:ServerId"] = "1",
            ["CommConfiguration:SslCertificate:Thumbprint"] = "00112233445566778899AABBCCDDEEFF00112233",
            ["EventProcessingSettings:DeviceArrivedEvent:FilteringPipelineCachingConfig:CacheExpirationRandomOffsetSeconds"] = "1",
            ["ConnectionStrings:LocationService"] = "Server=127.0.0.1;Database=none",
            ["ConnectionStrings:InsightCookDatabaseConnection"] = "Server=127.0.0.1;Database=none",
            ["ConnectionStrings:SystemDatabaseConnection"] = "Server=127.0.0.1;Database=none",
        }).Build();
        var services = new ServiceCollection().AddLogging().AddSingleton(config)
            .AddSingleton<IHostApplicationLifetime, Microsoft.Extensions.Hosting.Internal.ApplicationLifetime>();
        services.AddLocationServer(config);
        services.AddSingleton<IServiceInstanceRepository>(repository);
        await using var provider = services.BuildServiceProvider();
        var server = ActivatorUtilities.CreateInstance<Dratavo.DorriRo.LocationService.Hosting.Server.LocationServer>(provider);

        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        await server.StartAsync(cts.Token);
        try
        {
            // Online is written once the comm server listens; a certificate lookup that throws ends the start instead.
            for (var online = false; !online && !server.ExecuteTask.IsCompleted; await Task.Delay(50, cts.Token))
                lock (repository.Updates) online = repository.Updates.Contains((1, true));
            Assert.False(server.ExecuteTask.IsFaulted, server.ExecuteTask.Exception?.ToString());
        }
        finally
        {
            await server.StopAsync(CancellationToken.None);
        }
    }
}

[CollectionDefinition(LocationServerCommTests.Name, DisableParallelization = true)]
public class LocationServerCommCollection;
