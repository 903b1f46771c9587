using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using Backend.Tests.SystemManagement;

namespace Backend.Tests.Reports;

[Collection(SystemServiceCollection.Name)]
public sealed class ReportsTests : IClassFixture<ReportsServiceFixture>
{
    private static readonly Guid Owner = Guid.NewGuid();

    private static readonly Guid Other = Guid.NewGuid();

    private readonly ReportsServiceFixture _reports;

    public ReportsTests(ReportsServiceFixture reports)
    {
        _reports = reports;
        _reports.Admin = true;
        _reports.Features.Clear();
    }

    private async Task<(HttpStatusCode Status, JToken Body)> SendAsync(HttpMethod method, string uri, Guid user, object body = null)
    {
        var content = body == null ? null : new StringContent(JToken.FromObject(body).ToString(), Encoding.UTF8, "application/json");
        var response = await _reports.Client.SendAsync(_reports.Request(method, uri, user, content));
        var text = await response.Content.ReadAsStringAsync();
        return (response.StatusCode, response.IsSuccessStatusCode && text.Length > 0 ? JToken.Parse(text) : null);
    }

    private async Task<int> SaveAsync(string name, Guid user)
    {
        var saved = await SendAsync(HttpMethod.Post, "save", user, new { id = -1, name, definition = "{}", profileId = 5, profileTypeId = 1, baselineId = "location_signalstrength", reportType = 1 });
        Assert.Equal(HttpStatusCode.OK, saved.Status);
        return (int)saved.Body["id"];
    }

    [Fact]
    public async Task AReportIsSavedListedReadAndDeleted()
    {
        var id = await SaveAsync("Signal strength", Owner);

        var list = await SendAsync(HttpMethod.Get, "", Owner);
        var listed = list.Body.Single(r => (int)r["id"] == id);
        Assert.Equal("Signal strength", (string)listed["name"]);
        Assert.True((bool)listed["canDelete"]);

        var read = await SendAsync(HttpMethod.Get, id.ToString(), Owner);
        Assert.Equal(Owner, (Guid)read.Body["created"]["userId"]);

        var deleted = await SendAsync(HttpMethod.Delete, id.ToString(), Owner);
        Assert.True((bool)deleted.Body);
        Assert.DoesNotContain(_reports.Reports.All, r => r.Id == id);
    }

    [Fact]
    public async Task AUserWithViewAccessCannotDeleteAnotherUsersReport()
    {
        var id = await SaveAsync("Someone else's", Owner);
        _reports.Admin = false;
        _reports.Features.Add("ProfileViewAccess");

        var listed = (await SendAsync(HttpMethod.Get, "", Other)).Body.Single(r => (int)r["id"] == id);
        Assert.False((bool)listed["canDelete"]);

        var deleted = await SendAsync(HttpMethod.Delete, id.ToString(), Other);
        Assert.Equal(HttpStatusCode.InternalServerError, deleted.Status);
        Assert.Contains(_reports.Reports.All, r => r.Id == id);
    }

    [Fact]
    public async Task AUserWithViewAccessIsToldTheyMayDeleteTheReportTheySaved()
    {
        _reports.Admin = false;
        _reports.Features.Add("ProfileViewAccess");

        var saved = await SendAsync(HttpMethod.Post, "save", Owner, new { id = -1, name = "Mine", definition = "{}", profileId = 5, profileTypeId = 1, baselineId = "location_signalstrength", reportType = 1 });

        Assert.Equal(HttpStatusCode.OK, saved.Status);
        Assert.True((bool)saved.Body["canDelete"]);
        Assert.True((bool)(await SendAsync(HttpMethod.Delete, ((int)saved.Body["id"]).ToString(), Owner)).Body);
    }

    [Fact]
    public async Task AReportIsScheduledInATimeZone()
    {
        var schedule = new
        {
            name = "Weekly signal strength",
            reportId = 3,
            nextRun = new DateTime(2026, 3, 27, 8, 0, 0, DateTimeKind.Utc),
            definition = new { timezone = "Europe/Berlin", frequency = new { type = "periodic", runEvery = "1", runEveryUnit = "week", startDate = new DateTime(2026, 3, 20, 8, 0, 0, DateTimeKind.Utc) } },
        };
        var saved = await SendAsync(HttpMethod.Post, "schedule/save", Owner, schedule);
        Assert.Equal(HttpStatusCode.OK, saved.Status);

        var listed = (await SendAsync(HttpMethod.Get, "schedule/list/3", Owner)).Body.Single();
        Assert.Equal((int)saved.Body["id"], (int)listed["id"]);
        Assert.Equal("Europe/Berlin", (string)listed["definition"]["timezone"]);
        Assert.Equal(Owner, (Guid)listed["createdBy"]);
    }

    [Fact]
    public async Task AScheduleIsDeletedOnlyWithFullAccessToItsProfile()
    {
        var saved = await SendAsync(HttpMethod.Post, "schedule/save", Owner, new { name = "Daily", reportId = 4, definition = new { timezone = "UTC" } });
        var id = (int)saved.Body["id"];
        _reports.Admin = false;
        _reports.Features.Add("ProfileViewAccess");

        Assert.Equal(HttpStatusCode.Unauthorized, (await SendAsync(HttpMethod.Delete, $"schedule/delete/{id}", Other)).Status);
        Assert.NotNull(await _reports.Schedules.GetReportScheduleById(id));

        _reports.Features.Add("ProfileFullAccess");
        Assert.Equal(HttpStatusCode.OK, (await SendAsync(HttpMethod.Delete, $"schedule/delete/{id}", Other)).Status);
        Assert.Null(await _reports.Schedules.GetReportScheduleById(id));
    }
}
