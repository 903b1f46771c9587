using System.Net;
using Backend.Tests.LiveSupportAbstractions;
using Backend.Tests.Rooms;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions.Configurations;
using Dratavo.DorriRo.LiveSupport.AccessControl.Implementation;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Services;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Room;
using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.SupportRequest;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Data;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Services;
using Dratavo.DorriRo.Service.Contracts.Email;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using PubSubSupportRequestChangedEvent = Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events.SupportRequestChangedEvent;

namespace Backend.Tests.SupportRequests;

public class SupportRequestServiceTests
{
    private readonly FakeSupportRequestDatabase _db = new();
    private readonly Fake<IConnectionManager> _connections = Fake<IConnectionManager>.Create();
    private readonly Fake<IMessagingService> _messaging = Fake<IMessagingService>.Create();
    private readonly Fake<IParticipantService> _participants = Fake<IParticipantService>.Create();
    private readonly Fake<IRoomService> _rooms = Fake<IRoomService>.Create();
    private readonly Fake<IEmailServiceClient> _email = Fake<IEmailServiceClient>.Create();
    private readonly FakeAccessRules _access = new();
    private readonly IServiceProvider _provider;
    private readonly Guid _tech = Guid.NewGuid(), _techUser = Guid.NewGuid(), _deviceUser = Guid.NewGuid();

    public SupportRequestServiceTests()
    {
        _db.Queues.Add(new SupportQueueData
        {
            Id = 1, Status = SupportRequestQueueStatus.Enabled, DisplayName = "Help desk", SupportChannel = SupportChannel.Video,
            NotificationEmailList = "a@example.org;b@example.org", NotificationEmailConfigId = 7
        });
        _db.Queues.Add(new SupportQueueData { Id = 2, Status = SupportRequestQueueStatus.Enabled, SupportChannel = SupportChannel.Text });
        _db.Queues.Add(new SupportQueueData { Id = 3, Status = SupportRequestQueueStatus.Disabled, SupportChannel = SupportChannel.Video });
        _access.AllowedQueues.Add(1);
        _access.AllowedFeatures.Add("SupportRequest");
        _access.EnabledFeatures.Add("SupportRequest");
        var technician = new MellerexParticipant { Id = _techUser, ExternalId = _tech.ToString(), Type = ParticipantType.User };
        var device = new MellerexParticipant { Id = _deviceUser, ExternalId = "dev-1", Type = ParticipantType.Device };
        _participants.On[nameof(IParticipantService.GetAllUsers)] = _ => Task.FromResult<IEnumerable<MellerexParticipant>>([device, technician]);
        _participants.On[nameof(IParticipantService.GetByExternalId)] = args => Task.FromResult(new[] { device, technician }.SingleOrDefault(p => p.ExternalId == (string)args[0]));
        _participants.On[nameof(IParticipantService.GetParticipantIdByExternalId)] = args => Task.FromResult((string)args[0] == _tech.ToString() ? _techUser : (Guid?)null);
        _rooms.On[nameof(IRoomService.CreateAsync)] = args => Task.FromResult((Room)args[0]);
        _email.On["get_Connection"] = _ => Fake<IConnection>.Create().Object;

        // Registered as 026's AddSupportRequestDependency, 034's AddAuthDependency and 021's AddMellerexDependency do,
        // with the SupportRequest_*/SupportQueue_* providers faked.
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton<IMemoryCacheWrapper>(new MemoryCacheWrapper(new MemoryCache(new MemoryCacheOptions())));
        services.AddAccessControl();
        services.AddSingleton(_access);
        services.AddChatAccessControlService<FakeExternalAccessControlService>(() => Task.FromResult(new ChatConfiguration()));
        services.AddTransient(provider => new Lazy<IParticipantPreferenceService>(() => provider.GetService<IParticipantPreferenceService>()));
        services.AddSingleton(_connections.Object);
        services.AddSingleton(_messaging.Object);
        services.AddSingleton(_participants.Object);
        services.AddSingleton(_rooms.Object);
        services.AddSingleton(_email.Object);
        services.AddSingleton(Fake<IEncryptionManager>.Create().Object);
        services.AddSingleton<ISupportQueueService, SupportQueueService>();
        services.AddSingleton<ISupportRequestService, SupportRequestService>();
        services.AddSingleton<ISupportRequestAutoAssignmentService, SupportRequestAutoAssignmentService>();
        services.AddSingleton<ISupportRequestSubscriptionService, SupportRequestSubscriptionService>();
        services.AddSingleton<ISupportQueueDataProvider>(_db);
        services.AddSingleton<ISupportRequestDataProvider>(_db);
        _provider = services.BuildServiceProvider();
    }

    private ISupportRequestService Service => _provider.GetRequiredService<ISupportRequestService>();

    private List<SupportRequest> Published(string method) =>
        _messaging.CallsTo(method).Select(a => ((PubSubSupportRequestChangedEvent)a[0]).SupportRequest).ToList();

    [Fact]
    public async Task SubmitStoresTheRequestAnswersTheDeviceAndMailsTheQueue()
    {
        SupportRequest answered = null;
        var (code, request) = await Service.HandleSupportRequestSubmit(new DeviceUserEntity { ExternalId = "dev-1" }, SupportRequestType.Text, 1,
            sr => Task.FromResult(answered = sr));

        Assert.Equal(0, code);
        Assert.Same(request, answered);
        Assert.Equal(SupportRequestStatus.New, _db.Requests[request.Id].Status);
        Assert.Null(request.DevId);
        Assert.Equal(request.Id, Assert.Single(Published(nameof(IMessagingService.PublishToRemoteServersAsync))).Id);
        var mail = Assert.Single(_email.CallsTo(nameof(IEmailServiceClient.SendNotification)));
        Assert.Equal(["a@example.org", "b@example.org"], ((NotificationEmailModel)mail[0]).Recipients);
        Assert.Equal("SR-1", ((NotificationEmailModel)mail[0]).TemplateObjects["SrId"]);
        Assert.Equal(7, mail[1]);
    }

    [Theory]
    [InlineData(3, SupportRequestType.Text)]
    [InlineData(2, SupportRequestType.VideoCall)]
    [InlineData(9, SupportRequestType.Text)]
    public async Task SubmitToADisabledUnknownOrNarrowerQueueIsRefused(int queueId, SupportRequestType type)
    {
        var (code, request) = await Service.HandleSupportRequestSubmit(new DeviceUserEntity { ExternalId = "dev-1" }, type, queueId, _ => Task.CompletedTask);

        Assert.Equal((403, null), (code, request));
        Assert.Empty(_db.Requests);
    }

    [Fact]
    public async Task AcceptAssignsTheTechnicianAndOpensTheSupportRoom()
    {
        var id = _db.Add(1, "dev-1").Id;

        var (status, request) = await Service.HandleSupportRequestAccept(id, _tech);

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal(SupportRequestStatus.InProgress, request.Status);
        var room = (Room)Assert.Single(_rooms.CallsTo(nameof(IRoomService.CreateAsync)))[0];
        Assert.Equal(request.RoomId, room.Id);
        Assert.Equal((_techUser, RoomType.Support), (room.OwnerId.Value, room.RoomType));
        Assert.Equal([_techUser, _deviceUser], room.Participants.Select(p => p.UserId));
    }

    [Fact]
    public async Task AcceptOfARequestTakenByAnotherTechnicianIsAConflict()
    {
        var id = _db.Add(1, "dev-1", SupportRequestStatus.InProgress, Guid.NewGuid()).Id;

        Assert.Equal(HttpStatusCode.Conflict, (await Service.HandleSupportRequestAccept(id, _tech)).Item1);
        Assert.Empty(_rooms.Calls);
    }

    [Fact]
    public async Task AcceptWhoseRoomCannotBeOpenedClosesTheRequest()
    {
        var id = _db.Add(1, "unknown-device").Id;

        var (status, request) = await Service.HandleSupportRequestAccept(id, _tech);

        Assert.Equal(HttpStatusCode.RequestTimeout, status);
        Assert.Equal((SupportRequestStatus.Closed, null), (request.Status, request.RoomId));
        Assert.Equal(SupportRequestStatus.Closed, _db.Requests[id].Status);
    }

    [Fact]
    public async Task ResolveClosesTheRequestAndRemovesItsRoom()
    {
        var request = _db.Add(1, "dev-1", SupportRequestStatus.InProgress, _tech);
        request.RoomId = Guid.NewGuid();

        Assert.True(await Service.HandleSupportRequestResolve(request.Id));

        Assert.Equal(SupportRequestStatus.Closed, request.Status);
        Assert.Equal([request.RoomId, true], Assert.Single(_rooms.CallsTo(nameof(IRoomService.RemoveAsync))).Take(2));
        Assert.Equal(SupportRequestStatus.Closed, Assert.Single(Published(nameof(IMessagingService.PublishAsync))).Status);
    }

    [Fact]
    public async Task DeviceCancelsOnlyANewRequest()
    {
        var waiting = _db.Add(1, "dev-1");
        var taken = _db.Add(1, "dev-1", SupportRequestStatus.InProgress, _tech);

        Assert.True(await Service.HandleSupportRequestCancel(waiting.Id));
        Assert.False(await Service.HandleSupportRequestCancel(taken.Id));

        Assert.Equal((SupportRequestStatus.Closed, SupportRequestStatus.InProgress), (waiting.Status, taken.Status));
        Assert.Equal(waiting.Id, Assert.Single(Published(nameof(IMessagingService.PublishToRemoteServersAsync))).Id);
    }

    [Fact]
    public async Task TimedOutRequestsAreClosedAndCounted()
    {
        var old = _db.Add(1, "dev-1");
        old.CreationTime = DateTime.UtcNow.AddHours(-2);
        var recent = _db.Add(1, "dev-2");

        Assert.Equal(1, await Service.CloseTimedOutRequests(500, CancellationToken.None));

        Assert.Equal((SupportRequestStatus.Closed, SupportRequestStatus.New), (old.Status, recent.Status));
    }

    [Fact]
    public async Task AutoAssignmentGivesTheRequestToAnEligibleTechnicianAndRingsThem()
    {
        var request = _db.Add(1, "dev-1");

        await _provider.GetRequiredService<ISupportRequestAutoAssignmentService>().HandleAutoAssignmentRequest(request.ToModel());

        Assert.Equal(_tech, request.TechId);
        var ring = Assert.Single(_connections.CallsTo(nameof(IConnectionManager.SendEventToPeersAsyncByUserId)), a => (string)a[0] == "SR_CHANGE");
        Assert.Equal([_techUser], (IEnumerable<Guid>)ring[1]);
        Assert.Equal((request.Id, 15), (((SupportRequestChangedEvent)ring[2]).Request.Id, ((SupportRequestChangedEvent)ring[2]).TimeoutSec));
    }

    [Fact]
    public async Task DashboardShowsOnlyTheAllowedQueues()
    {
        _db.Add(1, "dev-1");
        _db.Add(1, "dev-2", SupportRequestStatus.InProgress, _tech);
        _db.Add(2, "dev-3");

        var response = await Service.HandleSupportRequestDashFetch(_tech.ToString(), new SupportRequestGetConfig { Take = 10 });

        Assert.Equal(["SR-1", "SR-2"], response.Requests.Select(r => r.PubId));
        Assert.Equal(2, response.ListSize);
        Assert.Equal(new Dictionary<int, int> { [0] = 1, [1] = 1 }, response.StatsByStatus);
        Assert.Empty((await Service.HandleSupportRequestDashFetch(_tech.ToString(), new SupportRequestGetConfig { Take = 10, QueueId = 2 })).Requests);
    }

    [Fact]
    public async Task DashboardSubscriberGetsTheRowsOnlyWhenTheyChange()
    {
        _db.Add(1, "dev-1");
        var connection = Fake<ISignalingConnection>.Create();
        connection.On["get_User"] = _ => new CommonUserEntity { ExternalId = _tech.ToString() };
        _provider.GetRequiredService<ISupportRequestSubscriptionService>().SetSubscription(connection.Object, new SupportRequestGetConfig { Take = 10, DynamicGridUpdate = true });

        await Service.SendDashboardUpdate(CancellationToken.None);
        await Service.SendDashboardUpdate(CancellationToken.None);
        _db.Add(1, "dev-2");
        await Service.SendDashboardUpdate(CancellationToken.None);

        var pushes = connection.CallsTo(nameof(ISignalingConnection.Send)).Select(a => (UnifiedMessage<SupportRequestDashChangedEvent>)a[0]).ToList();
        Assert.All(pushes, p => Assert.Equal("SR_DASH_CHANGE", p.MessageName));
        Assert.Equal([1, 0, 2], pushes.Select(p => p.Body.Requests?.Count() ?? 0));
    }
}
