using System.Reflection;
using Backend.Tests.FrameworkSecurity;
using Backend.Tests.SelfHost;
using Dratavo.Data.SqlClient;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.Reports;
using Dratavo.DorriRo.Reports.Implementation;
using Dratavo.DorriRo.Service.Contracts.Reports;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services;
using Unity;
using Xunit;

namespace Backend.Tests.Reports;

/// <summary>
/// 006 Reports.Implementation: definitions, schedules in time zones, and the AddReports wiring.
/// </summary>
public sealed class ReportsImplementationTests
{
    private static ReportsService Service(string dashboardConfig) =>
        new("Server=127.0.0.1", FakeOf.Create<IConfigService>(("GetConfig", (_, _) => dashboardConfig)), null);

    [Fact]
    public void ConfigureDefinition_AddsMissingSignalStrengthCharts()
    {
        var configure = typeof(ReportsService).GetMethod("ConfigureDefinition", BindingFlags.NonPublic | BindingFlags.Static, [typeof(OIReportDefinition)]);
        var definition = new OIReportDefinition { Charts = [new ReportElementBase { Id = "own", BaselineId = "SSSIGNALSTRENGTHTS" }], DataRequest = new() };

        configure.Invoke(null, [definition]);

        Assert.Equal(["own", "ssSignalQualityTS", "ssSignalNoiseTS", "ssSignalDropTS"], definition.Charts.Select(c => c.Id));
        Assert.Equal(["ssSignalQualityTS", "ssSignalNoiseTS", "ssSignalDropTS"], definition.DataRequest.Charts.Select(c => c.Id));
    }

    [Fact]
    public async Task RebuildReport_CustomReportTakesTheLiveDashboardCharts()
    {
        var service = Service("""{"apps":[{"id":"app1","pages":[{"id":"page1","charts":[{"id":"live1","name":"Usage","baselineId":"usageFmt"}]}]}]}""");
        var stored = """
            {"appConfig":{"id":"app1"},"pageConfig":{"id":"page1"},
             "charts":[{"id":"old","chartFormat":"usageFmt","reportHasPDF":true},{"id":"LIVE1","type":"url"},{"id":"typed","chartType":"bar"}],
             "dataRequest":{"charts":[{"dataConfigId":"d1","chartId":"usage","filters":{}}],"cascadingFilters":{"f":{"key":"k","dataRequestKey":"dk"}}}}
            """;

        var report = await service.RebuildReport(new ReportDBModel { Id = 7, Name = "r", ReportType = ReportType.Custom, Definition = stored });

        // Matched by chart format, then by id; charts with a chart type are dropped.
        Assert.Equal([("live1", null), ("live1", "img")], report.Definition.Charts.Select(c => (c.Id, c.Type)));
        Assert.Equal("live1", Assert.Single(report.Definition.DataRequest.Charts).ChartId);
        Assert.Equal(["k"], report.Definition.PageConfig.CascadingFilters.Keys);
        Assert.True(report.ReportHasPDF);
        Assert.False(report.ReportHasCSV);
    }

    [Fact]
    public async Task RebuildReport_StandardReportKeepsItsDefinition()
    {
        var report = await Service(null).RebuildReport(new ReportDBModel { ReportType = ReportType.Standard, Definition = """{"charts":[{"id":"c","reportHasCSV":true}]}""" });

        Assert.Equal("c", Assert.Single(report.Definition.Charts).Id);
        Assert.True(report.ReportHasCSV);
    }

    [Fact]
    public async Task DuplicateSchedule_WithoutTheNewReportId_FailsItsTask()
    {
        var duplicate = typeof(ReportsService).GetMethod("DuplicateSchedule", BindingFlags.NonPublic | BindingFlags.Instance);

        // The new report id left out takes its default, which is rejected before any connection.
        await Assert.ThrowsAsync<ApplicationException>(() => (Task)duplicate.Invoke(Service(null), [7, Type.Missing]));
    }

    [Fact]
    public async Task WebView2Write_WhenTheHelperNeverOpensItsPipe_FailsInsteadOfWaiting()
    {
        var write = typeof(WebView2Service).GetMethod("writeToWebView2", BindingFlags.NonPublic | BindingFlags.Instance);

        var sent = (Task)write.Invoke(new WebView2Service(), [WebViewRequestType.GenerateReportToPdf, "http://127.0.0.1", "{}", "[]", new ReportScheduleDefinition()]);

        // No helper runs here: the connect gives up after its 60 seconds.
        Assert.Same(sent, await Task.WhenAny(sent, Task.Delay(TimeSpan.FromSeconds(90))));
        await Assert.ThrowsAsync<IOException>(() => sent);
    }

    private static ReportScheduleDefinition Daily(DateTime? endDate = null) => new()
    {
        timezone = "America/New_York",
        frequency = new() { type = "periodic", runEvery = "1", runEveryUnit = "day", startDate = new DateTime(2026, 3, 1, 17, 0, 0, DateTimeKind.Utc), endDate = endDate }
    };

    [Fact]
    public void NextRun_KeepsTheWallClockTimeOfTheScheduleZoneAcrossDaylightSaving()
    {
        // 12:00 EST on 7 March is 17:00 UTC; a day later it is 12:00 EDT, 16:00 UTC.
        var next = ReportsScheduleService.CalculateNextRunBasedOnType(Daily(), new DateTime(2026, 3, 7, 17, 0, 0, DateTimeKind.Utc));

        Assert.Equal(new DateTime(2026, 3, 8, 16, 0, 0), next);
    }

    [Fact]
    public void NextRun_PastTheEndDateOrForAOnceSchedule_IsNone()
    {
        var afterEnd = ReportsScheduleService.CalculateNextRunBasedOnType(Daily(new DateTime(2026, 3, 8, 12, 0, 0)), new DateTime(2026, 3, 7, 17, 0, 0, DateTimeKind.Utc));
        var once = Daily();
        once.frequency.type = "once";

        Assert.Null(afterEnd);
        Assert.Null(ReportsScheduleService.CalculateNextRunBasedOnType(once, null));
    }

    [Fact]
    public void NextRun_ForAnIntervalThatIsNoNumber_IsNone()
    {
        var schedule = Daily();
        schedule.frequency.runEvery = "x";

        Assert.Null(ReportsScheduleService.CalculateNextRunBasedOnType(schedule, new DateTime(2026, 3, 7, 17, 0, 0, DateTimeKind.Utc)));
    }

    [Fact]
    public void NextRun_InTheSpringForwardGap_TakesTheStandardOffset()
    {
        // 02:30 on 8 March does not exist in New York; it is taken as 02:30 EST, 07:30 UTC.
        var next = ReportsScheduleService.CalculateNextRunBasedOnType(Daily(), new DateTime(2026, 3, 7, 7, 30, 0, DateTimeKind.Utc));

        Assert.Equal(new DateTime(2026, 3, 8, 7, 30, 0), next);
    }

    [Fact]
    public void AddReports_ResolvesTheReportServices_AndListsTimeZonesByOffset()
    {
        using var container = new UnityContainer();
        container.AddReports();
        container.RegisterInstance("InsightDwDatabaseConnection", "Server=127.0.0.1");
        container.RegisterInstance<IXSightRoleService>(new FakeRoleService());
        container.RegisterInstance(FakeOf.Create<IPermissionRegistry>());
        container.RegisterInstance(FakeOf.Create<IDatabase>());

        Assert.NotNull(container.Resolve<IReportsService>());
        Assert.NotNull(container.Resolve<IReportsScheduleService>());
        Assert.NotNull(container.Resolve<IWebView2Service>());
        var zones = container.Resolve<ITimeZoneService>().GetTimeZones().ToList();

        var kolkata = Assert.Single(zones, z => z.Id == "Asia/Kolkata");
        Assert.Equal((330, "Asia/Kolkata", "TimeZone__Options__AsiaKolkata"), (kolkata.BaseUtcOffset, kolkata.RegionCode, kolkata.Key));
        Assert.Equal(zones.Select(z => z.BaseUtcOffset).Order(), zones.Select(z => z.BaseUtcOffset));
    }
}
