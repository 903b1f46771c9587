using System.Net;
using System.Security.Cryptography;
using System.Text;
using Backend.Tests.Rooms;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.DataAccess.Abstractions;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.Model;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.Services;
using Dratavo.DorriRo.LiveSupport.RoomService.Client.Interfaces;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts;
using Dratavo.DorriRo.LiveSupport.Share.DorroRia;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages.Call;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.Entities;
using Dratavo.DorriRo.LiveSupport.Share.Model.Profiles;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using Dratavo.DorriRo.LiveSupport.Share.Settings;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model.Generic;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Backend.Tests.Calls;

// The call handler reads feature toggles, which the FeatureToggles tests switch to a read-only snapshot.
[Collection("FeatureToggles")]
public class MeshCallTests
{
    /// <summary>The vendor's ICE service: answers the configured address with a TURN server (shared key) and a STUN server.</summary>
    private class IceService : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent("""[{"url":"turn:turn.example.test:3478","key":"shared-key"},{"url":"stun:stun.example.test:3478"}]""")
            });
    }

    private readonly FakeCallDatabase _db = new();
    private readonly Fake<IConnectionManager> _connections = Fake<IConnectionManager>.Create();
    private readonly Fake<IMessagingService> _messaging = Fake<IMessagingService>.Create();
    private readonly Fake<IRoomServiceClient> _rooms = Fake<IRoomServiceClient>.Create();
    private readonly IServiceProvider _provider;
    private readonly Guid _roomId = Guid.NewGuid(), _owner = Guid.NewGuid(), _user = Guid.NewGuid();
    private readonly List<CallStatusChange> _statusChanges = new();

    public MeshCallTests()
    {
        // Registered as 113's AddCallDependency does, with the Call_* providers faked.
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddMemoryCache();
        services.AddHttpClient(string.Empty).ConfigurePrimaryHttpMessageHandler(() => new IceService());
        services.Configure<MellerexServiceConfiguration>(c => c.MellerexServiceUri = new Uri("https://ice.example.test/api/iceservers"));
        var settings = Fake<ISettingsDataProvider>.Create();
        settings.On[nameof(ISettingsDataProvider.GetMcLicenseDetails)] = _ => Task.FromResult(new McLicenseDetails { McRegistrationCode = "registration" });
        services.AddSingleton(settings.Object);
        services.AddSingleton(Fake<ISignalingServerInfoProvider>.Create().Object);
        services.AddSingleton(_connections.Object);
        services.AddSingleton(_messaging.Object);
        services.AddSingleton(_rooms.Object);
        services.AddSingleton<ICallDataProvider>(_db);
        services.AddSingleton<ICallParticipantDataProvider>(_db);
        services.AddSingleton(Fake<ICallParticipantMediaStateDataProvider>.Create().Object);
        services.AddSingleton<ICallParticipantService, CallParticipantService>();
        services.AddSingleton<ICallContextService, CallContextService>();
        services.AddSingleton<ICoturnConfigurationProviderService, CoturnConfigurationService>();
        services.AddSingleton<ICoturnConfigurationFetcherService, CoturnConfigurationService>();
        services.AddTransient<ICallMessageHandler, MeshCallMessageHandler>();
        _provider = services.BuildServiceProvider();

        _rooms.On[nameof(IRoomServiceClient.CreateAsync)] = args => Task.FromResult(new Room { Id = _roomId, OwnerId = ((Room)args[0]).OwnerId });
        _provider.GetRequiredService<ICallContextService>().CallStatusChanged.Subscribe(_statusChanges.Add);
    }

    private ICallContextService Calls => _provider.GetRequiredService<ICallContextService>();
    private ICallMessageHandler Handler => _provider.GetRequiredService<ICallMessageHandler>();
    private Task<CallContextModel> Start(Guid userId) => Calls.CreateAsync(new CallConfiguration { Profile = new CallProfile() }, userId);

    private static Fake<ISignalingConnection> Connection(Guid userId, Guid connectionId)
    {
        var connection = Fake<ISignalingConnection>.Create();
        connection.On["get_UserId"] = _ => (Guid?)userId;
        connection.On["get_ConnectionId"] = _ => connectionId;
        return connection;
    }

    private async Task<(Fake<ISignalingConnection> Connection, CallJoinResponseMessage Reply)> Join(Guid callId, Guid userId)
    {
        var connectionId = Guid.NewGuid();
        _db.Connections[connectionId] = (userId, "server-1");
        var connection = Connection(userId, connectionId);
        await Handler.HandleCallJoinRequest(new ConnectionMessage<CallJoinRequestMessage>(connection.Object, new UnifiedMessage<CallJoinRequestMessage>
        {
            Src = new MessageEndPoint("server-1", userId, connectionId),
            Body = new CallJoinRequestMessage { CallId = callId }
        }));
        return (connection, (CallJoinResponseMessage)Assert.Single(connection.CallsTo(nameof(ISignalingConnection.Reply)))[1]);
    }

    [Fact]
    public async Task StartingACallMakesARoomAndAWaitingCall()
    {
        var call = await Start(_owner);

        Assert.Equal(_owner, ((Room)Assert.Single(_rooms.CallsTo(nameof(IRoomServiceClient.CreateAsync)))[0]).OwnerId);
        Assert.Equal((_roomId, CallStatus.Waiting), (call.RoomId, call.CallStatus));
        Assert.Equal((int)CallStatus.Waiting, _db.Calls[call.CallId].Status);
    }

    [Fact]
    public async Task OnlyTheOwnerGetsTheWaitingCallOfARoomAgain()
    {
        var call = await Start(_owner);
        _rooms.On[nameof(IRoomServiceClient.GetAsync)] = _ => Task.FromResult(new Room { Id = _roomId, OwnerId = _owner });
        var again = new CallConfiguration { Profile = new CallProfile(), RoomId = _roomId };

        Assert.Equal(call.CallId, (await Calls.CreateAsync(again, _owner)).CallId);
        await Assert.ThrowsAsync<CallAlreadyExistsException>(() => Calls.CreateAsync(again, _user));
        Assert.Single(_db.Calls);
    }

    [Fact]
    public async Task SecondPeerJoiningEstablishesTheMeshCall()
    {
        var call = await Start(_owner);

        var (_, first) = await Join(call.CallId, _owner);
        var (_, second) = await Join(call.CallId, _user);

        Assert.Empty(first.Participants);
        Assert.Equal(_owner, Assert.Single(second.Participants).UserId);
        Assert.Equal((int)CallStatus.Ongoing, _db.Calls[call.CallId].Status);
        Assert.NotNull(_db.Calls[call.CallId].EstablishedTime);
        Assert.Equal([CallStatus.Waiting, CallStatus.Ongoing], _statusChanges.Select(s => s.CallStatus));
        Assert.Equal(_owner, Assert.IsType<CallStartedEvent>(Assert.Single(_messaging.CallsTo(nameof(IMessagingService.PublishToLocalServerAsync)))[0]).RequesterId);
        var usersLists = _connections.CallsTo(nameof(IConnectionManager.SendEventToPeerAsyncByConnectionId)).Where(a => (string)a[0] == "CALL_USERS").ToList();
        Assert.Equal(3, usersLists.Count);
        Assert.Equal(2, ((CallUsersListResponse)usersLists.Last()[3]).ConnectedUsers.Count());
    }

    [Fact]
    public async Task RejoiningFromAnotherDeviceListsOnlyTheOtherPeer()
    {
        var call = await Start(_owner);
        await Join(call.CallId, _owner);
        await Join(call.CallId, _user);

        var (_, reply) = await Join(call.CallId, _owner);

        Assert.Equal(_user, Assert.Single(reply.Participants).UserId);
    }

    [Fact]
    public async Task TheOnlyPeerRejoiningFromAnotherDeviceKeepsTheCall()
    {
        var call = await Start(_owner);
        await Join(call.CallId, _owner);

        var (connection, _) = await Join(call.CallId, _owner);

        Assert.Empty(_db.Archived);
        Assert.Equal(connection.Object.ConnectionId, Assert.Single(_db.Participants).ConnectionId);
    }

    [Fact]
    public async Task JoiningAFinishedCallIsAnsweredAsExpired()
    {
        var call = await Start(_owner);
        _db.Calls[call.CallId].Status = (int)CallStatus.Finished;
        var connectionId = Guid.NewGuid();
        var connection = Connection(_user, connectionId);

        await Handler.HandleCallJoinRequest(new ConnectionMessage<CallJoinRequestMessage>(connection.Object, new UnifiedMessage<CallJoinRequestMessage>
        {
            Src = new MessageEndPoint("server-1", _user, connectionId),
            Body = new CallJoinRequestMessage { CallId = call.CallId }
        }));

        var expiry = Assert.IsType<CallExpiryExceptionMessage>(Assert.Single(connection.CallsTo(nameof(ISignalingConnection.ReplyBadRequest)))[1]);
        Assert.Equal(call.CallId, expiry.CallId);
    }

    [Fact]
    public async Task JoinReplyServesTheIceServersWithCredentialsForTheUser()
    {
        await _provider.GetRequiredService<ICoturnConfigurationFetcherService>().FetchIceServersConfigurationFromDratavoServiceLock(forceUpdate: true);
        var call = await Start(_owner);

        var (_, reply) = await Join(call.CallId, _owner);

        var turn = reply.IceServers[0];
        Assert.Equal(["turn:turn.example.test:3478"], turn.Urls);
        Assert.EndsWith(":" + _owner, turn.UserName);
        Assert.Equal(Convert.ToBase64String(HMACSHA1.HashData(Encoding.UTF8.GetBytes("shared-key"), Encoding.UTF8.GetBytes(turn.UserName))), turn.Credential);
        Assert.Equal(["stun:stun.example.test:3478"], reply.IceServers[1].Urls);
        Assert.Null(reply.IceServers[1].UserName);
    }

    [Fact]
    public async Task PeerLeavingATwoPartyCallEndsIt()
    {
        var call = await Start(_owner);
        await Join(call.CallId, _owner);
        var (user, _) = await Join(call.CallId, _user);
        var userEndpoint = new MessageEndPoint("server-1", _user, _db.Participants.Single(p => p.ParticipantId == _user).ConnectionId);

        await Handler.HandleCallLeaveMessage(new ConnectionMessage<CallLeaveMessage>(user.Object, new UnifiedMessage<CallLeaveMessage>
        {
            Src = userEndpoint,
            Body = new CallLeaveMessage { CallId = call.CallId }
        }));

        Assert.Equal(_owner, ((MessageEndPoint)Assert.Single(_connections.CallsTo(nameof(IConnectionManager.ForwardEventToPeerAsync)))[1]).UserId);
        Assert.Empty(_db.Participants);
        Assert.Equal([call.CallId], _db.Archived);
        Assert.Equal(_user, Assert.Single(_messaging.CallsTo(nameof(IMessagingService.PublishToLocalServerAsync)).Select(a => a[0]).OfType<CallEndedEvent>()).RequesterId);
        Assert.Equal(CallStatus.Finished, _statusChanges.Last().CallStatus);
        var exit = (UnifiedMessage<CallExitMessage>)Assert.Single(_connections.CallsTo(nameof(IConnectionManager.SendRequestToConnection)))[0];
        Assert.Equal(_owner, exit.Dst.UserId);
    }
}
