using System.Net;
using System.Net.Http.Json;
using Backend.Tests.Rooms;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Services;
using Dratavo.DorriRo.LiveSupport.RoomService.Host.Common;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Backend.Tests.LiveSupportHosts;

[Collection(HostServicesCollection.Name)]
public class RoomsControllerTests
{
    [Fact]
    public async Task PostCreatesTheRoomOwnedByTheCallerAndLinksIt()
    {
        var rooms = Fake<IRoomService>.Create();
        rooms.On[nameof(IRoomService.CreateAsync)] = args => Task.FromResult((Room)args[0]);
        var participants = Fake<IParticipantService>.Create();
        var owner = Guid.NewGuid();
        participants.On[nameof(IParticipantService.GetCurrentUserMellerexParticipantId)] = _ => Task.FromResult<Guid?>(owner);
        using var host = await new HostBuilder().ConfigureWebHost(web => web.UseTestServer()
            .ConfigureServices(services =>
            {
                services.AddAuthorization();
                services.AddControllers().AddApplicationPart(typeof(DependencyInjectionExtension).Assembly);
                services.AddSingleton(rooms.Object);
                services.AddSingleton(participants.Object);
            })
            // The authorization check is the host's; the test starts behind it.
            .Configure(app => app.UseRouting().UseAuthorization().UseEndpoints(e => e.MapControllers().AllowAnonymous()))).StartAsync();
        var id = Guid.NewGuid();

        var response = await host.GetTestClient().PostAsJsonAsync("room/api/v1/rooms", new Room { Id = id, Name = "r" });
        await host.StopAsync();

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        Assert.Contains(id.ToString(), response.Headers.Location!.ToString());
        var created = (Room)Assert.Single(rooms.CallsTo(nameof(IRoomService.CreateAsync)))[0];
        Assert.Equal((id, owner), (created.Id, created.OwnerId));
    }
}
