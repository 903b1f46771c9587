using System.Security.Claims;
using Backend.Tests.Rooms;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Implementation;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Implementation.DataAccess.Extensions;
using Dratavo.DorriRo.LiveSupport.RoomService.Client.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Backend.Tests.Participants;

public class ParticipantServiceTests
{
    private readonly FakeParticipantDatabase _db = new();
    private readonly Fake<IRoomServiceClient> _rooms = Fake<IRoomServiceClient>.Create();
    private readonly Fake<IMessagingService> _messaging = Fake<IMessagingService>.Create();
    private readonly IServiceProvider _provider;

    public ParticipantServiceTests()
    {
        // Registered by 034's own AddAuthDependency, as 021 calls it; the Participant_* provider is faked.
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddMemoryCache();
        services.AddSingleton<IMemoryCacheWrapper, MemoryCacheWrapper>();
        services.AddSingleton(_rooms.Object);
        services.AddSingleton(_messaging.Object);
        services.AddAuthDependency("Server=unused", enableMVC: false);
        services.AddSingleton<IParticipantDataProvider>(_db);
        _provider = services.BuildServiceProvider();
    }

    private IParticipantService Service => _provider.GetRequiredService<IParticipantService>();

    [Fact]
    public async Task SignedInUserIsKnownByTheIdInItsClaims()
    {
        var publicId = Guid.NewGuid();
        var user = new ClaimsPrincipal(new ClaimsIdentity([new Claim("UserId", publicId.ToString())], "test"));

        var created = await Service.GetOrCreateParticipantIdByExternalId(publicId.ToString(), "Ann Lee", ParticipantType.User);

        Assert.Equal(("Ann Lee", ParticipantType.User), (created.UserName, created.Type));
        Assert.Equal(created.UserId, await Service.GetCurrentUserMellerexParticipantId(user));
    }

    [Fact]
    public async Task KnownParticipantIsRenamedWhenItComesBackUnderAnotherName()
    {
        var known = await Service.GetOrCreateParticipantIdByExternalId("ext-1", "Old Name", ParticipantType.User);

        var again = await Service.GetOrCreateParticipantIdByExternalId("ext-1", "New Name", ParticipantType.User);

        Assert.Equal((known.UserId, "New Name"), (again.UserId, again.UserName));
        Assert.Equal((known.UserId, "New Name"), Assert.Single(_db.Renamed));
        Assert.Single(_db.Rows);
    }

    [Fact]
    public async Task ARenamedParticipantIsReadWithItsNewNameAndNotRenamedAgain()
    {
        await Service.GetOrCreateParticipantIdByExternalId("ext-1", "Old Name", ParticipantType.User);
        await Service.GetOrCreateParticipantIdByExternalId("ext-1", "New Name", ParticipantType.User);

        await Service.GetOrCreateParticipantIdByExternalId("ext-1", "New Name", ParticipantType.User);

        Assert.Equal("New Name", (await Service.GetByExternalId("ext-1")).DisplayName);
        Assert.Single(_db.Renamed);
    }

    [Fact]
    public async Task SearchReturnsTheMatchingPageAsUserEntities()
    {
        _db.Rows.Add(new TechnicianParticipantData { Id = Guid.NewGuid(), DisplayName = "Anna Technician", Type = 1, Email = "anna@example.test" });
        _db.Rows.Add(new DeviceParticipantData { Id = Guid.NewGuid(), DisplayName = "Annex Scanner", Type = 0, OsVersion = "14" });
        _db.Rows.Add(new TechnicianParticipantData { Id = Guid.NewGuid(), DisplayName = "Bob", Type = 1 });

        var found = (await _provider.GetRequiredService<IExternalParticipantSearchService>().SearchParticipants("ann", null, 10, 0)).ToList();

        Assert.Equal([("Anna Technician", "anna@example.test"), ("Annex Scanner", null)],
            found.Select(u => (u.UserName, (u as TechnicianUserEntity)?.Email)));
        Assert.Equal("14", Assert.IsType<DeviceUserEntity>(found[1]).OsVersion);
        Assert.Equal(("ann", (ParticipantType?)null, 10, 0), (((string, ParticipantType?, int?, int?))Assert.Single(_db.Searches)));
    }

    [Fact]
    public async Task SearchLeavesOutTheExcludedUser()
    {
        var caller = new TechnicianParticipantData { Id = Guid.NewGuid(), DisplayName = "Anna Technician", Type = 1 };
        _db.Rows.Add(caller);
        _db.Rows.Add(new TechnicianParticipantData { Id = Guid.NewGuid(), DisplayName = "Annie Agent", Type = 1 });

        var found = await _provider.GetRequiredService<IExternalParticipantSearchService>().SearchParticipants("ann", null, 10, 0, caller.Id);

        Assert.Equal("Annie Agent", Assert.Single(found).UserName);
    }

    [Fact]
    public async Task AStoredDeviceIsReadAsADevice()
    {
        var device = new DeviceParticipantData { Id = Guid.NewGuid(), DisplayName = "Annex Scanner", Type = 0 };
        _db.Rows.Add(device);

        Assert.Equal(ParticipantType.Device, Assert.Single(await Service.GetByIdsExtended([device.Id])).Type);
    }

    [Fact]
    public async Task AnonymizingTakesParticipantsOutOfRoomsAndTellsTheServers()
    {
        var known = await Service.GetOrCreateParticipantIdByExternalId("ext-1", "Ann", ParticipantType.User);

        await _provider.GetRequiredService<IParticipantAnonymizationService>().AnonymizeParticipants("ext-1", "ext-unknown");

        Assert.Equal([known.UserId], (IEnumerable<Guid>)Assert.Single(_rooms.CallsTo(nameof(IRoomServiceClient.RemoveParticipantsAsync)))[0]);
        Assert.Equal([known.UserId], _db.Anonymized);
        var removed = Assert.IsType<ParticipantsRemovedEvent>(Assert.Single(_messaging.CallsTo(nameof(IMessagingService.PublishAsync)))[0]);
        Assert.Equal("ext-1", Assert.Single(removed.Participants).ExternalId);
    }

    [Fact]
    public async Task AnonymizingTellsTheCallerWhenTheRoomServiceFails()
    {
        await Service.GetOrCreateParticipantIdByExternalId("ext-1", "Ann", ParticipantType.User);
        _rooms.On[nameof(IRoomServiceClient.RemoveParticipantsAsync)] = _ => Task.FromException<bool>(new InvalidOperationException("room service down"));

        await Assert.ThrowsAsync<InvalidOperationException>(() => _provider.GetRequiredService<IParticipantAnonymizationService>().AnonymizeParticipants("ext-1"));

        Assert.Empty(_db.Anonymized);
        Assert.Empty(_messaging.Calls);
    }

    [Fact]
    public async Task AnonymizingUnknownParticipantsChangesNothing()
    {
        await _provider.GetRequiredService<IParticipantAnonymizationService>().AnonymizeParticipants("ext-unknown");

        Assert.Empty(_rooms.Calls);
        Assert.Empty(_db.Anonymized);
        Assert.Empty(_messaging.Calls);
    }
}
