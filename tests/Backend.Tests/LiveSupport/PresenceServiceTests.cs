using Backend.Tests.LiveSupportAbstractions;
using Dratavo.DorriRo.LiveSupport.PresenceService.Implementation.Services;
using Dratavo.DorriRo.LiveSupport.Share.Model.Presence;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Backend.Tests.LiveSupport;

public class PresenceServiceTests
{
    private readonly FakePresenceDataProvider _data = new();
    private readonly FakeMessagingService _messaging = new();
    private readonly (IConnectionManager Proxy, List<(string Method, object[] Args)> Calls) _connections = RecordingProxy.Create<IConnectionManager>();
    private readonly PresenceService _service;

    public PresenceServiceTests()
    {
        _service = new PresenceService(NullLogger<PresenceService>.Instance, _connections.Proxy, _messaging,
            new PresenceSubscriptionManager(), _data);
    }

    [Fact]
    public async Task StatusSetByTheUserIsStoredAndAnnouncedToAllServers()
    {
        var userId = Guid.NewGuid();
        _data.Answer = PresenceStatus.Busy;

        await _service.SetStatus(userId, PresenceStatus.Busy);

        Assert.Equal(("status", userId, (object)PresenceStatus.Busy), Assert.Single(_data.Updates));
        var state = Assert.Single(Assert.IsType<UserPresenceChangedEvent>(Assert.Single(_messaging.Published)).States);
        Assert.Equal((userId, PresenceStatus.Busy), (state.UserId, state.Status));
    }

    [Fact]
    public async Task NotApplicableStatusChangesNothing()
    {
        await _service.SetStatus(Guid.NewGuid(), PresenceStatus.NA);

        Assert.Empty(_data.Updates);
        Assert.Empty(_messaging.Published);
    }

    [Fact]
    public async Task ChangesReachOnlyConnectionsStillSubscribed()
    {
        var watcher = Guid.NewGuid();
        var watched = Guid.NewGuid();
        var states = await _service.Subscribe(watcher, [watched], reset: true);
        Assert.Equal(watched, Assert.Single(states).UserId);

        await _service.HandleStatesChanged([new PresenceData { UserId = watched, Status = PresenceStatus.Away }]);
        _service.Unsubscribe(watcher, null);
        await _service.HandleStatesChanged([new PresenceData { UserId = watched, Status = PresenceStatus.Offline }]);

        var call = Assert.Single(_connections.Calls);
        Assert.Equal(("SendEventToLocalPeersByConnectionIdAsync", "PR_CHANGE"), (call.Method, call.Args[0]));
        Assert.Equal(watcher, Assert.Single((IEnumerable<Guid>)call.Args[1]));
    }

    [Fact]
    public async Task GoingOfflineIsDroppedWhenTheUserComesBackWithinTheDelay()
    {
        var userId = Guid.NewGuid();

        var offline = _service.SetOnlineState(userId, false);
        await _service.SetOnlineState(userId, true);
        await offline;

        Assert.Equal(("signaling", userId, (object)true), Assert.Single(_data.Updates));
    }
}
