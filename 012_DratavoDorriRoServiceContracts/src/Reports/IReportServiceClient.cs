using Dratavo.Api.Metadata;
using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Service.Contracts.Reports;

/// <summary>
/// The reports service, as other services reach it; its address is the page the report renderer opens.
/// </summary>
[ServiceClient("reports")]
[RoutePrefix("")]
public interface IReportServiceClient : IBasicConnection
{
}

/// <summary>
/// The report schedules of the reports service, as other services run them.
/// </summary>
[ServiceClient("reports")]
[RoutePrefix("schedule")]
public interface IReportScheduleServiceClient : IBasicConnection
{
    [HttpPost]
    [Route("execute")]
    Task ExecuteReport([FromBody] ReportSchedule schedule);
}

public static class ReportServiceClientExtensions
{
    /// <summary>
    /// The address of the reports service, where the report renderer loads a report's page.
    /// </summary>
    public static string GetReportHtmlUrl(this IReportServiceClient client) => client.Connection?.BaseAddress?.ToString();
}
