/*
 * Builds the JSON array returned for a dashboard page. It runs the page's stored procedure, which
 * yields one row per chart holding a chart id and a data fragment, and wraps each fragment as
 * {"chartId":"…",fragment}. Request parameters become procedure arguments, with custom chart ids
 * mapped to configured ids on the way in and back on the way out. When the IPLookup feature toggle
 * is on, fragments for charts listed in _chartLookups pass through the IP lookup service first and
 * are appended after all other charts. Signal-strength range settings are read and saved through
 * their own procedures.
 */
using System.Data;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Dratavo.Data.SqlClient;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.Insight.DeviceAnalysis.Lib.Models;

namespace Dratavo.Insight.DeviceAnalysis.Lib.Services;

public class PageService
{
    /// <summary>
    /// Database access.
    /// </summary>
    private readonly IDatabase _database;

    private readonly IIpInfoService _ipInfoService;

    /// <summary>
    /// Maps the chart id written to the output to the IP field and the name field inside that
    /// chart's rows.
    /// </summary>
    private static readonly Dictionary<string, (string IpField, string NameField)> _chartLookups = new()
    {
        ["vpnTopDestinations"]            = ("webAddress", "hostName"),
        ["vpnMostDevicesUploadDownload"]  = ("webAddress", "hostName"),
        ["vpnTopDestinationsSpotlight"]   = ("webAddress", "hostName"),
    };

    public PageService(IDatabase database, IIpInfoService ipInfoService)
    {
        _database = database;
        _ipInfoService = ipInfoService;
    }

    /// <summary>
    /// Convert JsonElement to string
    /// </summary>
    private static string? ToStringValue(object? value)
    {
        // A null value stays null, and empty text becomes an empty string.
        if (value == null)
        {
            return null;
        }

        var str = value.ToString();

        if (string.IsNullOrEmpty(str))
        {
            return string.Empty;
        }

        // Takes the first number list, boolean or quoted string in the text. For example,
        // "\"abc\"" gives abc, "12,-3" stays 12,-3, and true or false then become "1" or "0". Text
        // with no match passes through unchanged.
        var match = Regex.Match(str, @"(?<value>(?:-?\d+(?:,-?\d+)*)|true|false|""(?<str>(?:[^""\\]|\\.)*)"")",
            RegexOptions.IgnorePatternWhitespace | RegexOptions.Compiled | RegexOptions.IgnoreCase,
            TimeSpan.FromSeconds(2));
        if (match.Success)
        {
            str = match.Groups["str"].Success
                ? match.Groups["str"].Value
                : match.Groups["value"].Value;
        }

        return string.Equals(str, "true", StringComparison.CurrentCultureIgnoreCase)
            ? "1"
            : string.Equals(str, "false", StringComparison.CurrentCultureIgnoreCase)
                ? "0"
                : str;
    }

    /// <summary>
    /// configuartion value holds pair of id chartid and custom id
    /// for charts that we want to show different than configured id
    /// </summary>
    public async Task<string> GetPageData(string pageId, Guid userPublicId, InsightPageParameters parameters)
    {
        var storedProcedureName = InsightConfiguration.GetPageStoredProcedureName(pageId);
        var pageInfo = InsightConfiguration.GetPageInfo(pageId);
        var dictChartIdToCustomId = pageInfo.mapChartIdToCustom;
        var dictCustomIdToChartId = pageInfo.mapCustomIdToChart;

        // An id missing from the custom map falls back to the part before its first underscore, so
        // "vpnTopDestinations_2" becomes "vpnTopDestinations".
        var chartIds = parameters.Charts
            .Select(c => dictCustomIdToChartId.GetValueOrDefault(c.Key, c.Key.Split('_')[0]))
            .ToList();

        // Charts with null values are left out. Each remaining value is inserted as raw JSON, e.g.
        // "chartA": {"top":5}.
        var chartParameterValues = parameters.Charts
            .Where(c => c.Value != null)
            .Select(chart => $"\"{dictCustomIdToChartId.GetValueOrDefault(chart.Key, chart.Key.Split('_')[0])}\": {chart.Value}")
            .ToList();
        
        // Filter values are quoted after conversion by ToStringValue, so booleans arrive as "1" or
        // "0".
        var cascadingFilters = parameters.CascadingFilters?
            .Select(filter => $"\"{filter.Key}\": \"{ToStringValue(filter.Value)!}\"")
            .ToList();
        
        // COP values are inserted unquoted, as raw JSON.
        var cascadingFilterCopand = parameters.COP?
            .Select(filter => $"\"{filter.Key}\": {filter.Value}")
            .ToList();

        var cmd = _database.StoredProcedures[storedProcedureName];
        cmd.Timeout = TimeSpan.Zero;
        cmd.Parameters.Add("startDate", parameters.StartDate);
        cmd.Parameters.Add("endDate", parameters.EndDate);
        cmd.Parameters.Add("chartIds", string.Join(",", chartIds));
        // Joins the pairs into one JSON object, for example {"chartA": {"top":5},"chartB": 3}.
        cmd.Parameters.Add("chartParams", $"{{{string.Join(",", chartParameterValues)}}}");
        cmd.Parameters.Add("profileId", parameters.ProfileId);
        cmd.Parameters.Add("userId", userPublicId);

        var path = parameters.Paths;
        // Groups take priority and are sent as {"gLst": groups}. Otherwise stores, then locations,
        // are comma-joined. With none of them the value is "-1".
        var pathList = path is not null && !string.IsNullOrEmpty(path.Groups)
            ? JsonSerializer.Serialize(new JsonObject() {{ "gLst", path.Groups }})
            : path?.Stores != null ? string.Join(",", path.Stores) : path?.Locations != null ? string.Join(",", path.Locations) : "-1";

        // Device requests send neither a path list nor a filter bar. Child requests add the path
        // list. Only the page-level branch sends filterBar and always sends a cascadingFilter,
        // falling back to COP and then to {}.
        if (parameters.McDeviceId != null)
        {
            cmd.Parameters.Add("mcDeviceId", parameters.McDeviceId);
            if (parameters.CascadingFilters != null)
            {
                cmd.Parameters.Add("cascadingFilter", $"{{{string.Join(",", cascadingFilters!)}}}");
            }
        }
        else if (parameters.ChildId != null)
        {
            cmd.Parameters.Add("childId", parameters.ChildId);
            if (parameters.CascadingFilters != null)
            {
                cmd.Parameters.Add("cascadingFilter", $"{{{string.Join(",", cascadingFilters!)}}}");
            }
            cmd.Parameters.Add("pathList", pathList);
        }
        else
        {
            if (!string.IsNullOrWhiteSpace(parameters.FilterBar))
            {
                cmd.Parameters.Add("filterBar", parameters.FilterBar);
            }

            if (parameters.CascadingFilters != null)
            {
                cmd.Parameters.Add("cascadingFilter", $"{{{string.Join(",", cascadingFilters!)}}}");
            }
            else if (parameters.COP != null) {
                cmd.Parameters.Add("cascadingFilter", $"{{{string.Join(",", cascadingFilterCopand!)}}}");
            }
            else
            {
                cmd.Parameters.Add("cascadingFilter", "{}");
            }

            cmd.Parameters.Add("pathList", pathList);
        }

        if (parameters.TimezoneOffset != null)
        {
            cmd.Parameters.Add("timezoneOffset", parameters.TimezoneOffset);
        }
        
        var sb = new StringBuilder("[");
        var ipLookupToggle = FeatureToggles.IsEnabled("IPLookup");
        // 2 passes: first pass starts the IP lookups, second awaits their results and appends them
        var ipLookupTasks = new Dictionary<string, Task<string>>();
        await cmd.ExecuteReaderAsync(reader =>
        {
            while (reader.Read())
            {
                var chartId = reader.GetString(0);
                var data = reader.GetString(1);

                if (string.IsNullOrWhiteSpace(data))
                {
                    continue;
                }

                // A row is reported under its custom id when one is configured, otherwise under
                // the procedure's chart id.
                dictChartIdToCustomId.TryGetValue(chartId, out var customId);
                if (string.IsNullOrWhiteSpace(customId))
                {
                    customId = chartId;
                }

                if (ipLookupToggle && _chartLookups.TryGetValue(customId, out var lookupFields))
                {
                    // The task starts without being awaited inside the reader callback, so lookups
                    // overlap with reading the remaining rows. A later row with the same custom id
                    // replaces the earlier task.
                    ipLookupTasks[customId] = _ipInfoService.GetIpLookups(data, lookupFields.IpField, lookupFields.NameField); // task starts right away
                }
                else
                {
                    // A length above 1 means something already follows the opening bracket, so a
                    // comma separator is needed.
                    if (sb.Length > 1)
                    {
                        sb.Append(",");
                    }
                    sb.AppendFormat("{{\"chartId\":\"{0}\",{1}}}", customId, data);
                }
            }
        });

        // 2nd pass: wait for all ipLookups as a bulk, then appendFormat sequentialy
        if (ipLookupTasks.Count > 0)
        {
            // Enriched charts are appended after all non-enriched ones, in the dictionary's
            // enumeration order. Awaiting each finished task only unwraps its result.
            await Task.WhenAll(ipLookupTasks.Values);
            foreach (var (cId, task) in ipLookupTasks)
            {
                var data = await task;
                if (sb.Length > 1)
                {
                    sb.Append(",");
                }
                sb.AppendFormat("{{\"chartId\":\"{0}\",{1}}}", cId, data);
            }
        }

        sb.Append("]");

        return sb.ToString();
    }

    public string GetStrengthConfig(int? id)
    {
        var result = _database.StoredProcedures["xds_GetSignalStrengthRanges"];
        result.Parameters.Add("RangeTypeId", id);
        
        var data = result.ExecuteScalar<string>();
        return string.IsNullOrWhiteSpace(data)
            ? "[]"
            : data.Replace("<A>", "").Replace("</A>", "");
    }

    public void UpdateStrengthConfig(string configPayload)
    {
        var result = _database.StoredProcedures["xds_SetSignalStrengthRangesEx"];
        result.Parameters.Add("config", configPayload);
        // Nothing is read back from the procedure, and the method returns no status.
        result.ExecuteNonQuery();
    }
}
