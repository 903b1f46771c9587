using Xunit;
using System.Net;
using System.Security.Claims;
using Unity;
using Backend.Tests.FrameworkClient;
using Backend.Tests.SelfHost;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Reports;
using Dratavo.DorriRo.Service.Contracts.Insight;
using Dratavo.DorriRo.Service.Contracts.Notification;
using Dratavo.DorriRo.Service.Contracts.Reports;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.Contracts.UserInfo;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;
using Dratavo.DorriRo.Service.Workflow.RestApi;
using Dratavo.DorriRo.Service.Workflow.RestApi.Engine;
using Dratavo.DorriRo.Service.Workflow.RestApi.Exceptions;
using Dratavo.DorriRo.Service.Workflow.RestApi.Providers;
using Dratavo.DorriRo.Service.Workflow.RestApi.Tasks;

namespace Backend.Tests.Workflow;

/// <summary>
/// Workflow tasks run by the engine from the container the service's Startup fills.
/// </summary>
[Collection("FeatureToggles")]
public class WorkflowTests
{
    private sealed class TestStartup : Startup
    {
        public void Register(IUnityContainer container) => RegisterTypes(container);
    }

    private static readonly Dictionary<string, IEnumerable<string>> Headers = new();

    private static IConnection Connection() => FakeOf.Create<IConnection>(("get_DefaultHeadersDictionary", (_, _) => Headers));

    private static (IUnityContainer Container, IWorkflowEngine Engine) NewWorkflowService(params Action<IUnityContainer>[] fakes)
    {
        // The program's container as TestServerHost fakes it, with the workflow service's own clients.
        var container = new TestServerHost().Container;
        container.RegisterInstance(FakeOf.Create<ITokenGenerator>(("GenerateHelpDeskToken", (_, _) => "token")));
        container.RegisterInstance(FakeOf.Create<IUserInfoService>(("get_Connection", (_, _) => Connection())));
        foreach (var fake in fakes)
        {
            fake(container);
        }

        new TestStartup().Register(container);
        return (container, container.Resolve<IWorkflowEngine>());
    }

    [Fact]
    public async Task Engine_RunsATaskWithItsSettingsAndReturnsItsResult()
    {
        string asked = null;
        var notification = new NotificationModel { IsEnabled = true };
        var (container, engine) = NewWorkflowService(c => c.RegisterInstance(FakeOf.Create<INotificationService>(
            ("get_Connection", (_, _) => Connection()),
            ("GetNotificationAsync", (_, args) => { asked = (string)args[0]; return Task.FromResult(notification); }))));

        var result = await engine.ExecuteSubWorkflow("IsWorkflowNotificationEnabledTask",
            new Dictionary<string, string> { ["GroupId"] = "3", ["NotificationName"] = "TicketOverdue" }, container);

        Assert.True(result.Success);
        Assert.Same(notification, result.Output);
        Assert.Equal("TicketOverdue", asked);
    }

    [Fact]
    public async Task Engine_DisabledNotificationFailsTheTask()
    {
        var (container, engine) = NewWorkflowService(c => c.RegisterInstance(FakeOf.Create<INotificationService>(
            ("get_Connection", (_, _) => Connection()),
            ("GetNotificationAsync", (_, _) => Task.FromResult(new NotificationModel { IsEnabled = false })))));

        var result = await engine.ExecuteSubWorkflow("IsWorkflowNotificationEnabledTask",
            new Dictionary<string, string> { ["GroupId"] = "3", ["NotificationName"] = "TicketOverdue" }, container);

        Assert.False(result.Success);
        Assert.Null(result.Output);
    }

    [Fact]
    public async Task Engine_MissingParameterRaisesWorkflowParameterException()
    {
        var (container, engine) = NewWorkflowService(c => c.RegisterInstance(FakeOf.Create<ITicketWatchersService>()));

        await Assert.ThrowsAsync<WorkflowParameterException>(() => engine.ExecuteSubWorkflow("AddWatchersTask",
            new Dictionary<string, string> { ["RecipientPublicIds"] = "[\"" + Guid.NewGuid() + "\"]" }, container));
    }

    [Fact]
    public async Task Engine_SettingOfTheWrongTypeRaisesWorkflowParameterException()
    {
        var (container, engine) = NewWorkflowService(c => c.RegisterInstance(FakeOf.Create<INotificationService>()));

        await Assert.ThrowsAsync<WorkflowParameterException>(() => engine.ExecuteSubWorkflow("IsWorkflowNotificationEnabledTask",
            new Dictionary<string, string> { ["GroupId"] = "three" }, container));
    }

    [Fact]
    public async Task OverdueTickets_EachOverdueTicketIsNotifiedAndListed()
    {
        var overdue = new[] { new TicketOverdueModel(), new TicketOverdueModel() };
        var notified = new List<TicketOverdueModel>();
        var (container, engine) = NewWorkflowService(c => c.RegisterInstance(FakeOf.Create<ITicketService>(
            ("get_Connection", (_, _) => Connection()),
            ("GetOverdueTickets", (_, _) => Task.FromResult<IEnumerable<TicketOverdueModel>>(overdue)),
            ("SendOverdueNotification", (_, args) => { notified.Add((TicketOverdueModel)args[0]); return Task.CompletedTask; }))));

        var result = await engine.ExecuteSubWorkflow("FindOverdueTicketsTask",
            new Dictionary<string, string> { ["OperationUserId"] = Guid.NewGuid().ToString() }, container);

        Assert.True(result.Success);
        Assert.Same(overdue, result.Output);
        Assert.Equal(overdue, notified);
    }

    [Fact]
    public async Task OverdueTickets_FailedFetchFailsTheTaskWithoutThrowing()
    {
        var (container, engine) = NewWorkflowService(c => c.RegisterInstance(FakeOf.Create<ITicketService>(
            ("get_Connection", (_, _) => Connection()),
            ("GetOverdueTickets", (_, _) => Task.FromException<IEnumerable<TicketOverdueModel>>(new HttpRequestException("down"))))));

        var result = await engine.ExecuteSubWorkflow("FindOverdueTicketsTask", new Dictionary<string, string>(), container);

        Assert.False(result.Success);
        Assert.Null(result.Output);
    }

    [Fact]
    public async Task OverdueTickets_NotFoundOnASendFailsTheTask()
    {
        var (container, engine) = NewWorkflowService(c => c.RegisterInstance(FakeOf.Create<ITicketService>(
            ("get_Connection", (_, _) => Connection()),
            ("GetOverdueTickets", (_, _) => Task.FromResult<IEnumerable<TicketOverdueModel>>(new[] { new TicketOverdueModel() })),
            ("SendOverdueNotification", (_, _) => Task.FromException(new RestRequestException("gone", HttpStatusCode.NotFound))))));

        var result = await engine.ExecuteSubWorkflow("FindOverdueTicketsTask",
            new Dictionary<string, string> { ["OperationUserId"] = Guid.NewGuid().ToString() }, container);

        Assert.False(result.Success);
    }

    [Fact]
    public async Task RescheduleReports_EachScheduleIsExecutedAndTheTaskSucceeds()
    {
        var executed = new List<int>();
        var (container, engine) = NewWorkflowService(
            c => c.RegisterInstance(FakeOf.Create<IReportScheduleServiceClient>(
                ("get_Connection", (_, _) => Connection()),
                ("ExecuteReport", (_, args) => { executed.Add(((ReportSchedule)args[0]).Id); return Task.CompletedTask; }))),
            c => c.RegisterInstance(FakeOf.Create<IReportServiceClient>()));

        var result = await engine.ExecuteSubWorkflow("RescheduleReportsTask",
            new Dictionary<string, string> { ["ReportSchedules"] = "[{\"Id\":1},{\"Id\":2}]" }, container);

        Assert.True(result.Success);
        Assert.Equal(new[] { 1, 2 }, executed);
    }

    [Fact]
    public void FormatCsv_EachTableBecomesACsvWithValuesThatHoldCommasQuoted()
    {
        var (container, _) = NewWorkflowService(c => c.RegisterInstance(FakeOf.Create<IWebView2Service>(
            ("Start", (_, _) => Task.FromResult("[[\"[{\\\"name\\\":\\\"Ann, B\\\",\\\"visits\\\":3}]\"]]")))));
        var task = container.Resolve<IWorkflowTask>("FormatCsvTask");
        task.GetType().GetProperty("Tables").SetValue(task, new DataTables { ["sales_2"] = new Newtonsoft.Json.Linq.JArray() });

        var result = task.Execute();

        Assert.True(result.Success);
        Assert.Equal(new[] { "filename=sales.csv;name,visits" + Environment.NewLine + "\"Ann, B\",3" + Environment.NewLine }, result.Output);
    }

    [Fact]
    public async Task FindDevice_AProfileWithOnlyAnAtRiskSectionIsConfigured()
    {
        IEnumerable<FindDeviceConfigModel> pool = null;
        var (container, engine) = NewWorkflowService(
            c => c.RegisterInstance(FakeOf.Create<IFindDeviceClient>(
                ("get_Connection", (_, _) => Connection()),
                ("GetEmailHistory", (_, _) => Task.FromResult("[]")))),
            c => c.RegisterInstance(FakeOf.Create<IProfileClient>(
                ("get_Connection", (_, _) => Connection()),
                ("GetConfig", (_, _) => Task.FromResult("[{\"profileId\":4,\"profileName\":\"Floor\",\"profileConfig\":" +
                    "{\"atRisk\":{\"emailDelivery\":3,\"onEnterTrigger\":true},\"emailConfig\":{\"sendTo\":[\"ann@example.com\"]}}}]")))),
            c => c.RegisterInstance(FakeOf.Create<IFindDeviceTaskPoolProvider>(
                ("ResetFindDeviceTasks", (_, args) => { pool = (IEnumerable<FindDeviceConfigModel>)args[0]; return null; }))));

        var result = await engine.ExecuteSubWorkflow("ConfigureFindDeviceTask", new Dictionary<string, string>(), container);

        Assert.True(result.Success);
        var config = Assert.Single(pool);
        Assert.Equal(RiskType.AtRisk, config.RiskType);
        Assert.True(config.AtRiskOnEnterTrigger);
        Assert.False(config.LostOnEnterTrigger);
    }

    [Fact]
    public async Task RunWatchlist_EmptyDataFailsTheTask()
    {
        var (container, engine) = NewWorkflowService(c => c.RegisterInstance(FakeOf.Create<IWatchlistService>(
            ("get_Connection", (_, _) => Connection()),
            ("GetData", (_, _) => Task.FromResult<object>(new Newtonsoft.Json.Linq.JObject())))));

        var result = await engine.ExecuteSubWorkflow("RunWatchlistTask",
            new Dictionary<string, string> { ["WatchlistConfig"] = "{\"wId\":5}" }, container);

        Assert.False(result.Success);
        Assert.Null(result.Output);
    }

    [Fact]
    public void SelectProperty_ValuesThatAreNotConvertibleAreReturnedAsTheyAre()
    {
        var ids = new[] { Guid.NewGuid(), Guid.NewGuid() };
        var task = new SelectPropertyTask { List = ids.Select(id => new UserInfoModel { UserId = id }).ToList(), Property = "UserId" };

        var result = task.Execute();

        Assert.True(result.Success);
        Assert.Equal(ids.Cast<object>(), (IEnumerable<object>)result.Output);
    }

    [Fact]
    public async Task Watchers_EachNewRecipientIsAddedByIdOnTheTicketService()
    {
        var user = new UserInfoModel { UserId = Guid.NewGuid(), Email = "ann@example.com" };
        using var ticketService = new LocalHttpServer(200, "[]");
        var clients = new ServiceClientFactory(new FakeServicesConfigurationManager(ticketService.Port, "ticket"), new FakeHostProvider());
        var (container, engine) = NewWorkflowService(c => c.RegisterInstance(clients.CreateServiceClient<ITicketWatchersService>()), c => c.RegisterInstance(FakeOf.Create<IUserInfoService>(
            ("get_Connection", (_, _) => Connection()),
            ("SearchUserInfo", (_, _) => Task.FromResult(new List<UserInfoModel> { user })))));

        var result = await engine.ExecuteSubWorkflow("AddWatchersTask", new Dictionary<string, string>
        {
            ["TicketId"] = "12",
            ["OperationUserPublicId"] = Guid.NewGuid().ToString(),
            ["RecipientPublicIds"] = "[\"" + user.UserId + "\"]"
        }, container);

        Assert.True(result.Success);
        Assert.Equal("POST", ticketService.Method);
        Assert.Equal("/dorriro/ticket/12/watcher/" + user.UserId, ticketService.PathAndQuery);
    }
}
