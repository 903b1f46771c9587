using Backend.Tests.Signaling;
using Dratavo.DorriRo.LiveSupport.ChatService.Host.Common;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.PresenceService.Host.Common;
using Dratavo.DorriRo.LiveSupport.PresenceService.Implementation.DataAccess;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Services;
using Dratavo.DorriRo.LiveSupport.SearchService.Implementation;
using Dratavo.DorriRo.LiveSupport.Share.Model.Presence;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using Dratavo.DorriRo.LiveSupport.Share.Settings;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Backend.Tests.LiveSupportHosts;

[Collection(HostServicesCollection.Name)]
public class LiveSupportHostsTests
{
    [Fact]
    public async Task ChatRequestIsAnsweredThroughTheChatHandler()
    {
        var room = Guid.NewGuid();
        await using var node = await SignalingNode.StartAsync("sig-1", new FakeRouteDataProvider(), services =>
        {
            services.AddChatDependency("unused");
            services.AddSingleton(Stub.Of<ISettingsDataProvider>());
            services.AddSingleton(Stub.Of<IChatRoomService>((m, _) => m == "CreateRoom" ? room : null));
        });
        node.Services.ConfigureChatHandlers();
        using var client = await SignalingClient.ConnectAsync(node);

        await client.SendAsync("CHAT_CREATE_ROOM", 0, new { });
        var reply = await client.ReceiveAsync("CHAT_CREATE_ROOM");

        Assert.Equal(room, reply.GetProperty("body").GetProperty("roomId").GetGuid());
    }

    [Fact]
    public async Task SearchRequestIsAnsweredWithParticipantsAndSupportRooms()
    {
        await using var node = await SignalingNode.StartAsync("sig-1", new FakeRouteDataProvider(), services =>
        {
            services.AddSearchDependency("unused");
            services.AddSingleton(Stub.Of<IExternalParticipantSearchService>((_, _) =>
                new[] { new CommonUserEntity { UserId = Guid.NewGuid(), UserName = "tech" } }.AsEnumerable()));
            services.AddSingleton(Stub.Of<IRoomService>((m, _) => m == "SearchUserRooms" ? new[] { Guid.NewGuid() }.AsEnumerable() : null));
        });
        using var client = await SignalingClient.ConnectAsync(node);

        await client.SendAsync("SEARCH", 0, new { searchText = "te" });
        var reply = await client.ReceiveAsync("SEARCH");

        var types = reply.GetProperty("body").GetProperty("searchResults").EnumerateArray().Select(r => r.GetProperty("searchType").GetInt32());
        Assert.Equal([0, 2], types);
    }

    [Fact]
    public async Task PresenceRequestIsAnsweredWithTheStoredStates()
    {
        var user = Guid.NewGuid();
        await using var node = await SignalingNode.StartAsync("sig-1", new FakeRouteDataProvider(), services =>
        {
            services.AddPresenceDependencies("unused");
            services.AddSingleton(Stub.Of<IPresenceDataProvider>((m, a) => m == "GetUsersStatesAsync"
                ? ((IEnumerable<Guid>)a[0]).Select(id => new PresenceData { UserId = id, Status = PresenceStatus.Busy })
                : null));
        });
        using var client = await SignalingClient.ConnectAsync(node);

        await client.SendAsync("PR_GET", 0, new { pids = new[] { user } });
        var state = (await client.ReceiveAsync("PR_GET")).GetProperty("body").GetProperty("states")[0];

        Assert.Equal(user, state.GetProperty("userId").GetGuid());
        Assert.Equal((int)PresenceStatus.Busy, state.GetProperty("status").GetInt32());
    }

    [Fact]
    public async Task RouteAddedOnAPeerIsKeptInTheLocalMapOnly()
    {
        var routes = new FakeRouteDataProvider();
        await using var node = await SignalingNode.StartAsync("sig-1", routes);
        var cid = Guid.NewGuid();

        await node.Services.GetRequiredService<IMediator>().Publish(new RouteAddedEvent { Cid = cid, Pid = Guid.NewGuid(), Sid = "sig-2" });

        Assert.Equal("sig-2", (await node.Services.GetRequiredService<IRouteMapService>().GetRouteMapByConnectionIdAsync(cid)).ServerId);
        Assert.Empty(await routes.GetByCidAsync(cid, default));
    }
}
