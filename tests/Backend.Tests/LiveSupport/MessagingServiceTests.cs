using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Presence;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Requests;
using Dratavo.DorriRo.LiveSupport.Share.Services;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Json;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Backend.Tests.LiveSupport;

public class MessagingServiceTests
{
    private class PresenceListener : INotificationHandler<UserPresenceChangedEvent>
    {
        public List<UserPresenceChangedEvent> Received { get; } = new();
        public bool Fail { get; set; }

        public Task Handle(UserPresenceChangedEvent notification, CancellationToken cancellationToken)
        {
            if (Fail) throw new InvalidOperationException("listener failed");
            Received.Add(notification);
            return Task.CompletedTask;
        }
    }

    private static (IMessagingService Messaging, IInterMellerexServerManager Servers) Create(PresenceListener listener)
    {
        var provider = new ServiceCollection()
            .AddLogging()
            .AddMediatR(c => c.RegisterServicesFromAssemblyContaining<BaseEvent>())
            .AddSingleton<INotificationHandler<UserPresenceChangedEvent>>(listener)
            .AddSingleton<IInterMellerexServerManager, InterMellerexServerManager>()
            .AddSingleton<IInterMellerexMessageClient, InterMellerexMessageClient>()
            .AddTransient<IMessagingService, MessagingService>()
            .BuildServiceProvider();
        return (provider.GetRequiredService<IMessagingService>(), provider.GetRequiredService<IInterMellerexServerManager>());
    }

    [Fact]
    public async Task EventIsPublishedLocallyAndHandedToEveryOtherServer()
    {
        var listener = new PresenceListener();
        var (messaging, servers) = Create(listener);
        var peer = new FakePeerHandler();
        servers.AddServer("peer-1", SignalingServerType.Xds, peer);
        var userId = Guid.NewGuid();

        var sent = await messaging.PublishAsync(new UserPresenceChangedEvent { States = [new PresenceData { UserId = userId, Status = PresenceStatus.Away }] });

        Assert.True(sent);
        Assert.Single(listener.Received);
        // The peer rebuilds the concrete event from the JSON it is handed.
        var remote = Assert.IsType<UserPresenceChangedEvent>(JsonHelper.Deserialize<BaseEvent>(Assert.Single(peer.Events)));
        Assert.Equal(userId, Assert.Single(remote.States).UserId);
    }

    [Fact]
    public async Task EventThatFailsLocallyIsNotSentToOtherServers()
    {
        var (messaging, servers) = Create(new PresenceListener { Fail = true });
        var peer = new FakePeerHandler();
        servers.AddServer("peer-1", SignalingServerType.Xds, peer);

        Assert.False(await messaging.PublishAsync(new UserPresenceChangedEvent { States = [] }));
        Assert.Empty(peer.Events);
    }

    [Fact]
    public async Task RequestGoesOnlyToAServerOfTheAskedType()
    {
        var (messaging, servers) = Create(new PresenceListener());
        var xds = new FakePeerHandler();
        var landanix = new FakePeerHandler();
        servers.AddServer("xds-1", SignalingServerType.Xds, xds);
        servers.AddServer("landanix-1", SignalingServerType.Landanix, landanix);

        // Callers name the XDS server type in capitals; the peers are registered as Xds.
        Assert.True(await messaging.SendRequestToRemoteServerAsync(new ConnectionCheckRequest(), SignalingServerType.XDS));

        Assert.Single(xds.Requests);
        Assert.Empty(landanix.Requests);
    }
}
