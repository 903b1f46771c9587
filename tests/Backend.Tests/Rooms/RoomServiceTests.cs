using Backend.Tests.LiveSupportAbstractions;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Configurations;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Services;
using Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Abstractions;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using Dratavo.DorriRo.LiveSupport.Share.Services;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using RoomParticipant = Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts.RoomParticipant;
using RoomRemovedEvent = Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events.RoomRemovedEvent;

namespace Backend.Tests.Rooms;

public class RoomServiceTests
{
    private readonly FakeRoomDatabase _db = new();
    private readonly Fake<IConnectionManager> _connections = Fake<IConnectionManager>.Create();
    private readonly Fake<IMessagingService> _messaging = Fake<IMessagingService>.Create();
    private readonly Fake<IParticipantService> _participants = Fake<IParticipantService>.Create();
    private readonly FakeAccessRules _access = new();
    private readonly IRoomService _service;
    private readonly Guid _owner = Guid.NewGuid(), _user = Guid.NewGuid();

    public RoomServiceTests()
    {
        // Registered as 023's AddRoomDependency and 021's AddMellerexDependency do, with the Room_* providers faked.
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddMemoryCache();
        services.AddSingleton<IMemoryCacheWrapper, MemoryCacheWrapper>();
        services.AddSingleton<IAsyncGranularLock, AsyncGranularLock>();
        services.Configure<RoomConfiguration>(c => c.RoomTimeoutInMin = 15);
        services.AddSingleton<IRoomDataProvider>(_db);
        services.AddSingleton<IRoomParticipantDataProvider>(_db);
        services.AddSingleton(_connections.Object);
        services.AddSingleton(_messaging.Object);
        services.AddSingleton(_participants.Object);
        services.AddSingleton<IExternalAccessControlService>(new FakeExternalAccessControlService(_access));
        services.AddSingleton<IRoomService, Dratavo.DorriRo.LiveSupport.RoomService.Implementation.Services.RoomService>();
        _service = services.BuildServiceProvider().GetRequiredService<IRoomService>();
    }

    private Room NewRoom() => new()
    {
        Id = Guid.NewGuid(),
        OwnerId = _owner,
        Participants = [new RoomParticipant { UserId = _owner }, new RoomParticipant { UserId = _user }]
    };

    private List<object[]> Sent(string messageType) =>
        _connections.CallsTo(nameof(IConnectionManager.SendEventToPeersAsyncByUserId)).Where(a => (string)a[0] == messageType).ToList();

    private List<object> Published(string method) => _messaging.CallsTo(method).Select(a => a[0]).ToList();

    [Fact]
    public async Task CreateStoresTheRoomAndTellsItsParticipants()
    {
        var room = await _service.CreateAsync(NewRoom());

        Assert.Equal(_owner, _db.Rooms[room.Id].OwnerId);
        Assert.Equal([_owner, _user], _db.ParticipantsOf(room.Id));
        Assert.Equal(room.Id, Assert.IsType<RoomCreatedEvent>(Assert.Single(Published("PublishToLocalServerAsync"))).RoomId);
        Assert.Equal([_owner, _user], (IEnumerable<Guid>)Assert.Single(Sent("ROOM_PARTICIPANT_ADDED"))[1]);
    }

    [Fact]
    public async Task CreateWaitsUntilEveryParticipantHasJoined()
    {
        var room = NewRoom();
        var creating = _service.CreateAsync(room, TimeSpan.FromSeconds(10));

        _service.NotifyUserJoined(new ParticipantJoinedEvent { RoomId = room.Id, UserId = _user });
        Assert.False(creating.IsCompleted);
        _service.NotifyUserJoined(new ParticipantJoinedEvent { RoomId = room.Id, UserId = _owner });

        Assert.Equal(room.Id, (await creating).Id);
        Assert.Single(Sent("ROOM_PARTICIPANT_ADDED"));
    }

    [Fact]
    public async Task CreateRemovesTheRoomWithoutArchiveWhenNobodyJoinsInTime()
    {
        var room = NewRoom();

        await Assert.ThrowsAsync<TimeoutException>(() => _service.CreateAsync(room, TimeSpan.FromMilliseconds(50)));

        Assert.Empty(_db.Rooms);
        Assert.Equal((room.Id, false), Assert.Single(_db.Deleted));
        Assert.Empty(Sent("ROOM_PARTICIPANT_ADDED"));
    }

    [Fact]
    public async Task ParticipantLeavingStaysOutWhileTheRoomGoesOn()
    {
        var room = await _service.CreateAsync(NewRoom());

        await _service.RemoveParticipantsAsync(room.Id, [_user], _user);

        Assert.Equal([_owner], _db.ParticipantsOf(room.Id));
        Assert.Equal([_user], Assert.IsType<RoomParticipantsRemovedEvent>(Assert.Single(Published("PublishAsync"))).Participants);
        var removed = Assert.Single(Sent("ROOM_PARTICIPANT_REMOVED"));
        Assert.Equal([_owner, _user], (IEnumerable<Guid>)removed[1]);
        Assert.Equal(_user, ((MessageEndPoint)removed[2]).UserId);
    }

    [Fact]
    public async Task OwnerLeavingClosesTheRoomForEveryone()
    {
        var room = await _service.CreateAsync(NewRoom());

        await _service.RemoveParticipantsAsync(room.Id, [_owner], _owner);

        Assert.Equal((room.Id, true), Assert.Single(_db.Deleted));
        Assert.Equal(_owner, Assert.IsType<RoomRemovedEvent>(Assert.Single(Published("PublishAsync"))).RequesterId);
        Assert.Equal([_owner, _user], (IEnumerable<Guid>)Assert.Single(Sent("ROOM_REMOVED"))[1]);
    }

    [Fact]
    public async Task AddingToARoomWhoseParticipantsAreNotCachedTellsEachPeerOnce()
    {
        var room = NewRoom();
        await _db.InsertAsync(new RoomData { Id = room.Id, OwnerId = _owner });
        await _db.InsertAsync([new RoomParticipantData { RoomId = room.Id, ParticipantId = _owner }, new RoomParticipantData { RoomId = room.Id, ParticipantId = _user }]);
        var newcomer = Guid.NewGuid();

        await _service.AddParticipantsAsync(room.Id, [new RoomParticipant { UserId = newcomer }]);

        Assert.Equal([_owner, _user, newcomer], (IEnumerable<Guid>)Assert.Single(Sent("ROOM_PARTICIPANT_ADDED"))[1]);
    }

    private UnifiedMessage<RoomTransferRequest> TransferRequest(Guid roomId, Guid target) => new()
    {
        Src = new MessageEndPoint("s1", _owner, Guid.NewGuid()),
        Dst = new MessageEndPoint(target),
        Body = new RoomTransferRequest { RoomId = roomId }
    };

    private void TargetAnswers(Guid target, bool accepted)
    {
        _participants.On[nameof(IParticipantService.GetByIds)] = _ => Task.FromResult<IEnumerable<MellerexParticipant>>(
            [new MellerexParticipant { Id = target, ExternalId = Guid.NewGuid().ToString() }]);
        _connections.On[nameof(IConnectionManager.SendRequestToUser)] = args => Answer(new ConnectionMessage(null,
            new UnifiedMessage<RoomTransferResponse>
            {
                Src = new MessageEndPoint("s1", target, Guid.NewGuid()),
                Body = new RoomTransferResponse { RoomId = ((UnifiedMessage<RoomTransferRequest>)args[0]).Body.RoomId, Accepted = accepted }
            }));
    }

    private static async IAsyncEnumerable<ConnectionMessage> Answer(ConnectionMessage message)
    {
        await Task.Yield();
        yield return message;
    }

    [Fact]
    public async Task TransferHandsTheRoomToTheAcceptingUser()
    {
        var room = await _service.CreateAsync(NewRoom());
        var target = Guid.NewGuid();
        _access.AllowedFeatures.Add("SupportRequest");
        TargetAnswers(target, accepted: true);

        var response = await _service.TransferRoom(room, TransferRequest(room.Id, target));

        Assert.True(response.Accepted);
        Assert.Equal(target, _db.Rooms[room.Id].OwnerId);
        Assert.Equal([_user, target], _db.ParticipantsOf(room.Id));
        var transferred = Assert.Single(Published("PublishToLocalServerAsync").OfType<RoomTransferredEvent>());
        Assert.Equal((_owner, target), (transferred.RequesterId.Value, transferred.TargetId));
    }

    [Fact]
    public async Task TransferIsNotOfferedToUsersWithoutSupportRequests()
    {
        var room = await _service.CreateAsync(NewRoom());
        var target = Guid.NewGuid();
        TargetAnswers(target, accepted: true);

        var response = await _service.TransferRoom(room, TransferRequest(room.Id, target));

        Assert.False(response.Accepted);
        Assert.Empty(_connections.CallsTo(nameof(IConnectionManager.SendRequestToUser)));
        Assert.Equal(_owner, _db.Rooms[room.Id].OwnerId);
    }

    [Fact]
    public async Task TransferToAnUnknownUserIsNotAccepted()
    {
        var room = await _service.CreateAsync(NewRoom());
        _access.AllowedFeatures.Add("SupportRequest");
        _participants.On[nameof(IParticipantService.GetByIds)] = _ => Task.FromResult<IEnumerable<MellerexParticipant>>([]);

        var response = await _service.TransferRoom(room, TransferRequest(room.Id, Guid.NewGuid()));

        Assert.False(response.Accepted);
        Assert.Empty(_connections.CallsTo(nameof(IConnectionManager.SendRequestToUser)));
        Assert.Equal(_owner, _db.Rooms[room.Id].OwnerId);
    }

    [Fact]
    public async Task InactiveRoomIsAnnouncedThenClosed()
    {
        var room = await _service.CreateAsync(NewRoom());

        await _service.ScheduleRemovalOfInactiveRoom(room.Id);

        Assert.Equal([_owner, _user], (IEnumerable<Guid>)Assert.Single(Sent("ROOM_INACTIVITY"))[1]);
        Assert.Empty(_db.Rooms);
        Assert.Equal(room.Id, Assert.IsType<RoomRemovedEvent>(Assert.Single(Published("PublishAsync"))).RoomId);
        Assert.Equal([_owner, _user], (IEnumerable<Guid>)Assert.Single(Sent("ROOM_REMOVED"))[1]);
    }

    [Fact]
    public async Task FailedRoomBatchReadIsPassedOnNotReadAsNoRooms()
    {
        // The connection was never opened, so reading the batch fails.
        await Assert.ThrowsAsync<InvalidOperationException>(() => new RoomBatch().Read(Guid.NewGuid()));
    }

    private sealed class RoomBatch() : Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Extensions.GetRoomByRoomIdsExecutor("Server=none", null)
    {
        public Task<IEnumerable<RoomData>> Read(Guid roomId) => OnBatchExecute(new Microsoft.Data.SqlClient.SqlConnection(), [roomId], default);
    }
}
