using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;
using Backend.Tests.SelfHost;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Ticket.Model;

namespace Backend.Tests.Tickets;

/// <summary>
/// Device snapshots through SnapshotController as AddTicketService wires it: taken section by section from the (faked)
/// device server with the caller's token, shown in the viewer's time zone, and read back as a ticket activity.
/// </summary>
public sealed class SnapshotControllerTests : IAsyncLifetime
{
    private readonly TicketServiceFixture _t = new();

    public Task InitializeAsync() => _t.InitializeAsync();

    public Task DisposeAsync() => _t.DisposeAsync();

    [Fact]
    public async Task DeviceSnapshot_IsCreatedAndRead()
    {
        var tokens = new List<string>();
        var connection = FakeOf.Create<IConnection>(("ApplyToken", (_, args) => { tokens.Add((string)args[0]); return null; }));
        var deviceServer = FakeOf.Create<IMcPublicService>(
            ("get_Connection", (_, _) => connection),
            ("GetDeviceFullDetails", (_, args) => Task.FromResult($"{{\"Id\":\"{args[0]}\",\"LastCheckInTime\":\"2026-01-02T10:00:00Z\"}}")),
            ("GetDeviceApplications", (_, _) => Task.FromResult("[{\"Name\":\"Scan\"},{\"Name\":\"Mail\"}]")),
            ("GetDeviceProfiles", (_, _) => Task.FromException<string>(new RestRequestException("not for this device", HttpStatusCode.NotFound))));
        _t.Answers["GetMcPublicServiceClient"] = args => (int?)args[0] == 1 ? deviceServer : null;
        _t.Answers["GetActivity"] = args => new[] { new ActivityEntity { ActivityId = (int)args[1], ActivityTypeId = 7, ActivityType = "devicesnapshot", Description = "before repair" } };
        _t.Answers["GetTicket"] = args => new Dratavo.DorriRo.Service.Contracts.Ticket.ExtendedTicketModel { TicketId = "17", GroupId = 3 };
        using var create = new HttpRequestMessage(HttpMethod.Post, "/snapshots")
        {
            Content = TicketServiceFixture.Json(new DeviceModel { DeviceId = "eMC1-dev", DeviceName = "Scanner 7", McDeviceId = "dev", McConnectionId = 1, McVersion = "2025.1" }),
        };
        create.Headers.Add("hd-timezone-offset", "60");
        create.Headers.Add("hd-mc-tokens", "{\"1\":\"mc-token\"}");
        using var read = new HttpRequestMessage(HttpMethod.Get, "/snapshots/55");
        read.Headers.Add("x-ticketId", "17");

        using var created = await _t.Client.SendAsync(create);
        using var got = await _t.Client.SendAsync(read);

        Assert.Equal(HttpStatusCode.OK, created.StatusCode);
        var snapshot = JObject.Parse(await created.Content.ReadAsStringAsync());
        Assert.Equal(("Scanner 7", "dev", 1), ((string)snapshot["deviceName"], (string)snapshot["mcDeviceId"], (int)snapshot["mcConnectionId"]));
        Assert.Equal(["mc-token"], tokens);
        var sections = (JObject)snapshot["sections"];
        Assert.Equal(["Details", "Applications"], sections.Properties().Select(section => section.Name));
        Assert.Equal("dev", (string)sections["Details"]["properties"]["Id"]["value"]);
        Assert.Equal("2026-01-02 11:00:00", (string)sections["Details"]["properties"]["LastCheckInTime"]["value"]);
        Assert.Equal(["Scan", "Mail"], sections["Applications"]["rows"].Select(row => (string)row["Name"]["value"]));
        Assert.Equal(HttpStatusCode.OK, got.StatusCode);
        var activity = JObject.Parse(await got.Content.ReadAsStringAsync());
        Assert.Equal((55, "before repair"), ((int)activity["activityId"], (string)activity["description"]));
        Assert.Equal([17, 55], _t.Single("GetActivity"));
    }

    [Fact]
    public async Task DeviceSnapshot_OfAnotherTicketIsNotFound()
    {
        // Snapshot 55 belongs to ticket 18; the caller may view ticket 17.
        _t.Answers["GetActivity"] = args => args[0] is null or 18 ? new[] { new ActivityEntity { ActivityId = 55, ParentActivityId = 18, ActivityType = "devicesnapshot" } } : [];
        _t.Answers["GetTicket"] = _ => new Dratavo.DorriRo.Service.Contracts.Ticket.ExtendedTicketModel { TicketId = "17", GroupId = 3 };
        using var read = new HttpRequestMessage(HttpMethod.Get, "/snapshots/55");
        read.Headers.Add("x-ticketId", "17");

        using var got = await _t.Client.SendAsync(read);

        Assert.Equal(HttpStatusCode.NotFound, got.StatusCode);
    }
}
