using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Utils;
using Dratavo.DorriRo.LiveSupport.RoomService.Client.Interfaces;
using Dratavo.DorriRo.LiveSupport.RoomService.Client.Services;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Configurations;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Requests;
using Dratavo.DorriRo.LiveSupport.SearchService.Abstractions.Models;
using Dratavo.DorriRo.LiveSupport.SearchService.Abstractions.Utils;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Backend.Tests.LiveSupportAbstractions;

public class RoomAndParticipantTests
{
    private class AddParticipantsHandler : IRequestHandler<AddParticipantsRequest, bool>
    {
        public static AddParticipantsRequest Received;

        public Task<bool> Handle(AddParticipantsRequest request, CancellationToken cancellationToken)
        {
            Received = request;
            return Task.FromResult(true);
        }
    }

    [Fact]
    public async Task RoomClientSendsParticipantsAndRequesterThroughMediator()
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddMediatR(config => config.RegisterServicesFromAssemblyContaining<RoomServiceClient>());
        services.AddTransient<IRequestHandler<AddParticipantsRequest, bool>, AddParticipantsHandler>();
        services.AddSingleton<IMessagingService, FakeMessagingService>();
        services.AddSingleton<IRoomServiceClient, RoomServiceClient>();
        var client = services.BuildServiceProvider().GetRequiredService<IRoomServiceClient>();
        Guid roomId = Guid.NewGuid(), requester = Guid.NewGuid(), user = Guid.NewGuid();

        Assert.True(await client.AddParticipantsAsync(roomId, new[] { user }, requester));

        var request = AddParticipantsHandler.Received;
        Assert.Equal((roomId, requester), (request.RoomId, request.RequesterId));
        Assert.Equal(user, Assert.Single(request.Participants).UserId);
    }

    [Fact]
    public async Task RoomSettingsReadParticipantLimitOnceWithDefault()
    {
        var settings = new FakeSettingsDataProvider();
        Assert.Equal(3, (await new RoomSettingsService(settings).GetSettings(CancellationToken.None)).ParticipantLimitPerRoom);

        settings.Settings["RoomConfig.ParticipantLimitPerRoom"] = "5";
        var service = new RoomSettingsService(settings);
        Assert.Equal(5, (await service.GetSettings(CancellationToken.None)).ParticipantLimitPerRoom);

        settings.Settings["RoomConfig.ParticipantLimitPerRoom"] = "9";
        Assert.Equal(5, (await service.GetSettings(CancellationToken.None)).ParticipantLimitPerRoom);
    }

    [Fact]
    public void ParticipantsBecomeUserEntitiesByKindAndOthersAreRefused()
    {
        var device = new DeviceParticipant { Id = Guid.NewGuid(), DisplayName = "Scanner", OsVersion = "14", GroupPath = "/Store", Type = ParticipantType.Device };
        var technician = new TechnicianParticipant { Id = Guid.NewGuid(), Email = "a@b.c", Type = ParticipantType.User };

        var deviceEntity = Assert.IsType<DeviceUserEntity>(device.ToUserEntityExtended());
        Assert.Equal((device.Id, "Scanner", "14", "/Store"), (deviceEntity.UserId, deviceEntity.UserName, deviceEntity.OsVersion, deviceEntity.Path));
        Assert.Equal("a@b.c", Assert.IsType<TechnicianUserEntity>(technician.ToUserEntityExtended()).Email);
        Assert.Throws<InvalidOperationException>(() => new MellerexParticipant { Type = ParticipantType.Anonymous }.ToUserEntityExtended());
    }

    [Fact]
    public void SearchResultsTakeTheKindOfTheUserEntity()
    {
        var device = new DeviceUserEntity { UserId = Guid.NewGuid(), Family = "Android", Path = "/Store" };

        var deviceResult = Assert.IsType<DeviceSearchResult>(((CommonUserEntity)device).ToContract());
        Assert.Equal((SearchType.Device, device.UserId, "Android", "/Store"), (deviceResult.SearchType, deviceResult.UserId, deviceResult.Family, deviceResult.Path));
        Assert.Equal(SearchType.Technician, new TechnicianUserEntity { Email = "a@b.c" }.ToContract().SearchType);
        Assert.Equal(SearchType.Technician, new CommonUserEntity { UserName = "x" }.ToContract().SearchType);
    }
}
