using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Contracts.Snapshot;
using Dratavo.DorriRo.Service.Ticket.Model;

namespace Backend.Tests.Tickets;

/// <summary>
/// Device snapshots through SnapshotController: taken from the (faked) device server and read back as a ticket activity.
/// </summary>
public sealed class SnapshotControllerTests : IAsyncLifetime
{
    private readonly TicketServiceFixture _t = new();

    public Task InitializeAsync() => _t.InitializeAsync();

    public Task DisposeAsync() => _t.DisposeAsync();

    [Fact]
    public async Task DeviceSnapshot_IsCreatedAndRead()
    {
        var taken = new SnapshotModel { DeviceName = "Scanner 7", Sections = { ["Details"] = new SnapshotSection { Key = "Details" } } };
        _t.Answers["GetDeviceSnapshotFromMobiControlAsync"] = _ => taken;
        _t.Answers["TransformSnapshot"] = args => args[0];
        _t.Answers["GetActivity"] = args => new[] { new ActivityEntity { ActivityId = (int)args[1], ActivityTypeId = 7, ActivityType = "devicesnapshot", Description = "before repair" } };
        using var create = new HttpRequestMessage(HttpMethod.Post, "/snapshots")
        {
            Content = TicketServiceFixture.Json(new DeviceModel { DeviceId = "eMC1-dev", McDeviceId = "dev", McConnectionId = 1, McVersion = "2025.1" }),
        };
        create.Headers.Add("hd-snapshot-format", "Png");
        create.Headers.Add("hd-timezone-offset", "60");
        using var read = new HttpRequestMessage(HttpMethod.Get, "/snapshots/55");
        read.Headers.Add("x-ticketId", "17");
        _t.Answers["GetTicket"] = args => new Dratavo.DorriRo.Service.Contracts.Ticket.ExtendedTicketModel { TicketId = "17", GroupId = 3 };

        using var created = await _t.Client.SendAsync(create);
        using var got = await _t.Client.SendAsync(read);

        Assert.Equal(HttpStatusCode.OK, created.StatusCode);
        Assert.Equal("Scanner 7", (string)JObject.Parse(await created.Content.ReadAsStringAsync())["deviceName"]);
        Assert.Equal("dev", ((DeviceModel)_t.Single("GetDeviceSnapshotFromMobiControlAsync")[0]).McDeviceId);
        Assert.Equal(["Details"], ((Dictionary<string, string>)_t.Single("TransformSnapshot")[1]).Keys);
        var options = (SnapshotDisplayOptions)_t.Single("set_DisplayOptions")[0];
        Assert.Equal((SnapshotFormat.Png, 60), (options.SnapshotFormat, options.TimeZoneOffset));
        Assert.Equal(HttpStatusCode.OK, got.StatusCode);
        var activity = JObject.Parse(await got.Content.ReadAsStringAsync());
        Assert.Equal((55, "before repair"), ((int)activity["activityId"], (string)activity["description"]));
        Assert.Equal([null, 55], _t.Single("GetActivity"));
    }
}
