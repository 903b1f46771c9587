/*
 * Fetches app-usage-per-device report data from SQL Server as one XML string.
 * GetAppUsagePerDeviceReportData turns the report's date range name into yyyy-MM-dd start and end
 * dates computed from the current UTC time. It then calls the rpt_AppUsageByDevice stored
 * procedure with the user, profile and dates, and passes the XML reader to GetString to be
 * serialized. Failures are logged and return an empty string, the same value returned when the
 * procedure yields no XML.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using log4net;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Service.Contracts.Reports;
using System.Data;
using System.Xml.Linq;

namespace Dratavo.DorriRo.Reports.Implementation;

public class ReportsCustomDataProvider : IReportsCustomDataProvider
{
    /// <summary>
    /// Set at construction and used to open a new connection on each call; no connection is kept
    /// between calls.
    /// </summary>
    private readonly string _connectionString;
    private static readonly ILog _log = LogManager.GetLogger(typeof(ReportsService));

    public ReportsCustomDataProvider(string connectionString)
    {
        _connectionString = connectionString;
    }

    public async Task<string> GetAppUsagePerDeviceReportData(Guid userId, Report report)
    {
        _log.Debug("GetAppUsagePerDeviceReportData");
        var currentDate = DateTime.UtcNow;
        string? startDate = report.Definition.DataRequest?.Date?.StartDate;
        string? endDate = report.Definition.DataRequest?.Date?.EndDate;

        // A missing range name falls back to the last 7 days; a name matching no case below leaves
        // the start and end dates from the request unchanged.
        var reportDateRange = report.Definition.DataRequest?.Date?.DateRangeType ?? "Last 7 Days";

        switch (reportDateRange)
        {
            case "Last 30 Days":
            case "last30Days":
                // Ranges include today, so 30 days back is -29: on day 30 of a month the start is
                // day 1.
                startDate = currentDate.AddDays(-29).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                endDate = currentDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                break;

            case "Last Month":
            case "lastMonth":
                int year = currentDate.Year;
                // In January month becomes 0, so it wraps to December of the previous year.
                int month = currentDate.Month - 1;
                if (month == 0)
                {
                    month = 12;
                    year -= 1;
                }
                startDate = new DateTime(year, month, 1).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                // The day before the first of the current month is the last day of the previous
                // month, whatever that month's length or a leap year.
                endDate = new DateTime(currentDate.Year, currentDate.Month, 1).AddDays(-1).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                break;

            case "Month":
            case "month":
                startDate = new DateTime(currentDate.Year, currentDate.Month, 1).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                endDate = currentDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                break;

            case "Yesterday":
            case "yesterday":
                startDate = currentDate.AddDays(-1).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                endDate = currentDate.AddDays(-1).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                break;

            case "Today":
            case "today":
                startDate = currentDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                endDate = currentDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                break;

            case "last7Days":
            case "Last 7 Days":
                startDate = currentDate.AddDays(-6).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                endDate = currentDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                break;

            case "Last Week":
            case "lastWeek":
                var lastWeek = System.Globalization.CultureInfo.InvariantCulture.Calendar.AddWeeks(currentDate, -1);
                // DayOfWeek counts from Sunday as 0, so weeks run Sunday to Saturday: from a
                // Wednesday (3) the start steps back 3 days.
                var startOfLastWeek = lastWeek.AddDays(-(int)lastWeek.DayOfWeek);
                startDate = startOfLastWeek.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                endDate = startOfLastWeek.AddDays(6).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                break;

            case "Week":
            case "week":
                // Uses the same Sunday-to-Saturday week, so the end date can be after today.
                var startOfWeek = currentDate.AddDays(-(int)currentDate.DayOfWeek);
                startDate = startOfWeek.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                endDate = startOfWeek.AddDays(6).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                break;
        }
        try
        {
            await using var con = new SqlConnection(_connectionString);
            await con.OpenAsync();
            await using var fetchCmd = new SqlCommand("rpt_AppUsageByDevice", con) { CommandType = CommandType.StoredProcedure };
            fetchCmd.Parameters.AddWithValue("userid", userId);
            fetchCmd.Parameters.AddWithValue("profileId", report.ProfileId);
            fetchCmd.Parameters.AddWithValue("startDate", startDate);
            fetchCmd.Parameters.AddWithValue("endDate", endDate);
            // ExecuteXmlReaderAsync expects the procedure to return XML, such as from a FOR XML
            // query.
            using var xmlReader = await fetchCmd.ExecuteXmlReaderAsync();
            return await GetString(xmlReader);
        }
        catch (Exception ex)
        {
            // Any exception is logged here, and execution falls through to the empty-string return
            // below.
            _log.Error("GetAppUsagePerDeviceReportData failed", ex);
        }
        return string.Empty;
    }

    private static async Task<string> GetString(XmlReader xmlReader)
    {
        // MoveToContentAsync skips to the first content node. None means the reader held no XML,
        // so nothing is loaded. Otherwise the whole document is read and written back on one line
        // without added indentation, with whitespace in the data kept.
        return await xmlReader.MoveToContentAsync() == XmlNodeType.None
            ? string.Empty
            : (await XDocument.LoadAsync(xmlReader, LoadOptions.PreserveWhitespace, CancellationToken.None))
            .ToString(SaveOptions.DisableFormatting);
    }
}
