using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;
using Dratavo.DorriRo.Framework.RestApi.Models;
using Dratavo.DorriRo.Service.Contracts.Activity;
using Dratavo.DorriRo.Service.Contracts.Group;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.Contracts.UserInfo;
using Dratavo.DorriRo.Service.Ticket.Model;
using Backend.Tests.RestApi;

namespace Backend.Tests.Tickets;

/// <summary>
/// The ticket jobs through TicketsController and the ticket service, over faked ticket-database providers.
/// </summary>
public sealed class TicketsControllerTests : IAsyncLifetime
{
    private readonly TicketServiceFixture _t = new();

    public Task InitializeAsync()
    {
        _t.Answers["GetTicket"] = args => new ExtendedTicketModel { TicketId = args[0].ToString(), GroupId = 3, Status = "open", Title = "Printer jam" };
        return _t.InitializeAsync();
    }

    public Task DisposeAsync() => _t.DisposeAsync();

    private HttpClient Client => _t.Client;

    [Fact]
    public async Task Create_MakesADraftInTheHeadersGroup()
    {
        _t.Answers["CreateDraftTicket"] = _ => "{\"ticketId\":41}";
        using var request = new HttpRequestMessage(HttpMethod.Post, "/create") { Content = TicketServiceFixture.Json(new DraftTicket { title = "No network" }) };
        request.Headers.Add("hd-group-id", "5");

        using var response = await Client.SendAsync(request);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("41", await response.Content.ReadAsStringAsync());
        var args = _t.Single("CreateDraftTicket");
        Assert.Equal(TestAuthenticationHandler.UserId, args[0]);
        Assert.Equal(5, ((DraftTicket)args[1]).groupId);
        Assert.Equal("No network", ((DraftTicket)args[1]).title);
    }

    [Fact]
    public async Task Get_ReturnsTheTicketWithItsPrefixedId()
    {
        _t.Answers["GetTicketPrefix"] = _ => "IT-";

        using var response = await Client.GetAsync("/17");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var ticket = JObject.Parse(await response.Content.ReadAsStringAsync());
        Assert.Equal("IT-17", (string)ticket["prefixedTicketId"]);
        Assert.Equal("Printer jam", (string)ticket["title"]);
        Assert.Equal(3, _t.Single("GetTicketPrefix")[0]);
        // External incidents are off, so the ticket is read among the normal groups.
        Assert.All(_t.Calls.Where(c => c.Method == "GetTicket"), call => Assert.Equal(GroupTypeId.Normal, call.Args[3]));
    }

    [Fact]
    public async Task Update_StoresTheChangeAndPublishesTicketUpdated()
    {
        _t.Answers["UpdateTicket"] = _ => 1;
        var body = new SubmitTicket { TicketId = 17, TicketData = [new TicketUpdateData { Property = "priority", Value = "high" }] };

        using var response = await Client.PutAsync("/update", TicketServiceFixture.Json(body));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("high", ((SubmitTicket)_t.Single("UpdateTicket")[1]).TicketData[0].Value);
        var (name, content) = Assert.Single(_t.Published);
        Assert.Equal("Ticket.Updated", name);
        Assert.Equal("17", ((OperationMessageContent<TicketModel>)content).ElementId);
    }

    [Fact]
    public async Task Update_RefusesASubjectThatStartsLikeAFormula()
    {
        var body = new SubmitTicket { TicketId = 17, TicketData = [new TicketUpdateData { Property = "subject", Value = "=cmd()" }] };

        using var response = await Client.PutAsync("/update", TicketServiceFixture.Json(body));

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.DoesNotContain(_t.Calls, c => c.Method == "UpdateTicket");
    }

    [Fact]
    public async Task DeleteActivity_RefusesAnActivityOfAnotherTicket()
    {
        // Activity 9 belongs to ticket 18.
        _t.Answers["GetActivity"] = args => args[0] is null or 18 ? new[] { new ActivityEntity { ActivityId = 9, ParentActivityId = 18, ActivityType = "note" } } : [];

        using var response = await Client.DeleteAsync("/17/activities/9");

        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        Assert.DoesNotContain(_t.Calls, c => c.Method == "DeleteActivity");
    }

    [Fact]
    public async Task GroupHeader_DoesNotStandInForTheTicketsGroup()
    {
        // The caller may do everything in group 5 only; ticket 17 is in group 3.
        _t.Answers["IsUserAllowedFeature"] = args => (int)args[2] == 5;
        using var tag = new HttpRequestMessage(HttpMethod.Post, "/17/tags/4");
        using var note = new HttpRequestMessage(HttpMethod.Post, "/17/activities") { Content = TicketServiceFixture.Json(new NoteActivityModel { ActivityType = "note", NoteText = "Rebooted" }) };
        tag.Headers.Add("hd-group-id", "5");
        note.Headers.Add("hd-group-id", "5");

        using var tagged = await Client.SendAsync(tag);
        using var noted = await Client.SendAsync(note);

        Assert.Equal((HttpStatusCode.Forbidden, HttpStatusCode.Forbidden), (tagged.StatusCode, noted.StatusCode));
        Assert.DoesNotContain(_t.Calls, c => c.Method is "AddTag" or "CreateOrUpdateActivity");
    }

    [Fact]
    public async Task SubmitStatus_SetsTheStatus()
    {
        _t.Answers["SubmitTicket"] = _ => 1;

        using var response = await Client.PostAsync("/17/submit/resolved", null);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal([TestAuthenticationHandler.UserId, 17, "resolved"], _t.Single("SubmitTicket"));
        Assert.Equal("Ticket.Updated", Assert.Single(_t.Published).Name);
    }

    [Fact]
    public async Task Watchers_AddsTheWatcherAndListsThem()
    {
        var watcher = Guid.NewGuid();
        _t.Answers["AddWatcher"] = _ => 1;
        _t.Answers["GetWatchers"] = _ => "{\"UserId\":\"" + watcher + "\"}";

        using var added = await Client.PostAsync($"/17/watcher/{watcher}", null);
        using var listed = await Client.GetAsync("/17/watchers");

        Assert.Equal(HttpStatusCode.OK, added.StatusCode);
        var user = (WatcherUser)_t.Single("AddWatcher")[1];
        Assert.Equal((17, watcher), (user.TicketId, user.WatcherId));
        Assert.Equal(watcher, (Guid)JArray.Parse(await listed.Content.ReadAsStringAsync())[0]["userInfoPublicId"]);
    }

    [Fact]
    public async Task Tags_AddsATag()
    {
        _t.Answers["AddTag"] = _ => 1;

        using var response = await Client.PostAsync("/17/tags/4", null);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal([TestAuthenticationHandler.UserId, 17, 4], _t.Single("AddTag"));
    }

    [Fact]
    public async Task Links_LinksTwoTickets()
    {
        _t.Answers["AddTicketLink"] = _ => 9;

        using var response = await Client.PostAsync("/link", TicketServiceFixture.Json(new LinkTicket { TicketId = 17, LinkedTicketId = 18 }));

        Assert.Equal("9", await response.Content.ReadAsStringAsync());
        Assert.Equal(18, ((LinkTicket)_t.Single("AddTicketLink")[1]).LinkedTicketId);
    }

    [Fact]
    public async Task Search_FindsTicketsToLink()
    {
        _t.Answers["SearchTicketsForLink"] = _ => new[] { new TicketSearch { TicketId = 18, GroupId = 3, Subject = "Printer" } };

        using var response = await Client.GetAsync("/search/link/17/Printer");

        Assert.Equal(18, (int)JArray.Parse(await response.Content.ReadAsStringAsync())[0]["ticketId"]);
        Assert.Equal([TestAuthenticationHandler.UserId, 17, "", "Printer"], _t.Single("SearchTicketsForLink"));
    }

    [Fact]
    public async Task Anonymise_AnonymisesTheUserEverywhereAndTellsTheServices()
    {
        var user = Guid.NewGuid();
        _t.Answers["GetAnonymousUser"] = _ => new UserInfoModel { UserId = Guid.NewGuid() };
        _t.Answers["GetUser"] = _ => new UserInfoModel { UserId = user, UserType = UserInfoType.Manual };

        using var response = await Client.PostAsync($"/privacy/anonymizeUser/{user}", null);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(user.ToString(), _t.Single("AnonymizeUser")[1]);
        Assert.Equal(user, _t.Single("RemoveSessionsByUserId")[0]);
        Assert.Equal([user.ToString()], (string[])_t.Single("AnonymizeParticipants")[0]);
        var (name, content) = Assert.Single(_t.Published);
        Assert.Equal(("Users.Anonymized", user), (name, ((UserAnonymizedNotification)content).UserId));
    }

    [Fact]
    public async Task OverdueNotification_PublishesTicketOverdue()
    {
        var creator = Guid.NewGuid();

        using var response = await Client.PostAsync("/send/overdue/notification", TicketServiceFixture.Json(new TicketOverdueModel { TicketId = "17", CreationUserId = creator }));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var (name, content) = Assert.Single(_t.Published);
        var message = (OperationMessageContent<TicketOverdueModel>)content;
        Assert.Equal(("Ticket.Overdue", "17", creator), (name, message.ElementId, message.UserId));
    }
}
