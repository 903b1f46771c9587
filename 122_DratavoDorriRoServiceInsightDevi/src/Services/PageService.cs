/*
 * Builds the JSON data for an insight page. It turns the page parameters into stored procedure
 * arguments, runs the page's procedure, and wraps each returned chart row as a {"chartId":...}
 * object inside one JSON array. Chart ids are translated in both directions through the page info.
 * When a toggle is on, rows for the listed VPN charts are first passed through the IP info
 * service. The class also reads and writes signal strength range configuration through two other
 * procedures.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Dratavo.Data.SqlClient;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;
using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services;

/// <summary>
/// Data
/// </summary>
public class PageService
{
    private readonly IDatabase m_Database;
    private readonly IIpInfoService m_IpInfoService;

    /// <summary>
    /// Custom chart ids whose data goes through IP lookup when the "IPLookup" toggle is on, each
    /// paired with the JSON property names that hold the address and the host name.
    /// </summary>
    private static readonly Dictionary<string, (string ipKey, string hostnameKey)> s_IpLookupChartKeys = new()
    {
        ["vpnTopDestinations"] = ("webAddress", "hostName"),
        ["vpnMostDevicesUploadDownload"] = ("webAddress", "hostName"),
        ["vpnTopDestinationsSpotlight"] = ("webAddress", "hostName"),
    };

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="database"></param>
    public PageService(IDatabase database, IIpInfoService ipInfoService)
    {
        m_Database = database;
        m_IpInfoService = ipInfoService;
    }

    /// <summary>
    /// Format a value to be inserted in the page data
    /// Wraps string values in double quotes
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private static string? FormatValue(object? value)
    {
        // Null stays null, while an empty string comes back as empty, so the two cases stay
        // distinct.
        if (value == null)
            return null;

        var str = value.ToString();

        if (string.IsNullOrEmpty(str))
            return string.Empty;

        // Stored procedure checks whether value is \"(.*)\". Extract only the string
        // value without the quotes if it matches the pattern(valid JSON string), or extracts the value & adds quotes for numbers
        // For example: ["123",123,true,"false"]
        var match = Regex.Match(str, @"(?<value>(?:-?\d+(?:\.\d+)?(?:,-?\d+(?:\.\d+)?)*)|true|false|""(?<str>(?:[^""\\]|\\.)*)"")",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace, TimeSpan.FromSeconds(2));

        // Only the first match is used. For "\"abc\"" the str group gives abc without quotes, and
        // for 12.5 the value group gives 12.5. Text with no match, such as abc, passes through
        // unchanged.
        if (match.Success)
        {
            str = match.Groups["str"].Success ? match.Groups["str"].Value : match.Groups["value"].Value;
        }

        // A bool true has the ToString "True", which the pattern matches, so it is returned here
        // as "1".
        if (string.Equals(str, "true", StringComparison.CurrentCultureIgnoreCase))
            return "1";
        else if (string.Equals(str, "false", StringComparison.CurrentCultureIgnoreCase))
            return "0";
        else
            return str;
    }

    /// <summary>
    /// The set of arguments depends on whether McDeviceId is given, else ChildId, else neither,
    /// checked in that order.
    /// </summary>
    public async Task<string> GetPageData(string pageId, Guid userPublicId, InsightPageParameters parameters)
    {
        var procName = InsightConfiguration.GetPageStoredProcedureName(pageId);
        var pageInfo = InsightConfiguration.GetPageInfo(pageId);
        var mapChartToCustom = pageInfo.mapChartIdToCustom;
        var mapCustomToChart = pageInfo.mapCustomIdToChart;

        // Extract just the chart IDs from the composite dictionary keys.
        var list_nameOfCharts = parameters.Charts.Select(c => mapCustomToChart.GetValueOrDefault(c.Key, c.Key.Split('_')[0])).ToList();
        // Only charts with a non-null value are included, and the value is inserted unquoted, so
        // it must already be JSON. The key uses the same mapping as the id list, falling back to
        // the text before the first underscore, so vpnTopDestinations_2 becomes
        // vpnTopDestinations.
        var list_chartParams = parameters.Charts.Where(c => c.Value != null).Select(chart => "\"" + mapCustomToChart.GetValueOrDefault(chart.Key, chart.Key.Split('_')[0]) + "\": " + chart.Value).ToList(); // The keys need to be surrounded with "" for the DB.
        // Each value goes through FormatValue and is then always quoted, so true becomes "1".
        var list_cascadingFilterData = parameters.CascadingFilters?.Select(filter => $"\"{filter.Key}\": \"{FormatValue(filter.Value)}\"").ToList(); // The keys need to be surrounded with "" for the DB.
        // COP values are inserted raw. They are sent only in the default branch, and only when no
        // cascading filters exist.
        var list_copFilterData = parameters.COP?.Select(filter => "\"" + filter.Key + "\": " + filter.Value).ToList(); // The keys need to be surrounded with "" for the DB.

        // Call stored procedure
        var command = m_Database.StoredProcedures[procName];
        command.Timeout = TimeSpan.Zero;
        command.Parameters.Add("startDate", parameters.StartDate);
        command.Parameters.Add("endDate", parameters.EndDate);
        command.Parameters.Add("chartIds", string.Join(",", list_nameOfCharts));
        command.Parameters.Add("chartParams", "{" + string.Join(",", list_chartParams) + "}");
        command.Parameters.Add("profileId", parameters.ProfileId);
        command.Parameters.Add("userId", userPublicId);

        // The path argument falls back in order: a non-empty Groups string becomes {"gLst":...},
        // else Stores, else Locations joined by commas, else "-1". It is sent only in the ChildId
        // and default branches.
        var validPathList = parameters.Paths is { Groups: not null and not "" }
            ? JsonSerializer.Serialize(new JsonObject { ["gLst"] = parameters.Paths.Groups })
            : parameters.Paths?.Stores != null
                ? string.Join(",", parameters.Paths.Stores)
                : parameters.Paths?.Locations != null
                    ? string.Join(",", parameters.Paths.Locations)
                    : "-1";

        // In this branch neither pathList nor filterBar is sent.
        if (parameters.McDeviceId != null)
        {
            command.Parameters.Add("mcDeviceId", parameters.McDeviceId);

            if (parameters.CascadingFilters != null)
                command.Parameters.Add("cascadingFilter", "{" + string.Join(",", list_cascadingFilterData!) + "}");
        }
        else if (parameters.ChildId != null)
        {
            command.Parameters.Add("childId", parameters.ChildId);

            if (parameters.CascadingFilters != null)
                command.Parameters.Add("cascadingFilter", "{" + string.Join(",", list_cascadingFilterData!) + "}");

            command.Parameters.Add("pathList", validPathList);
        }
        else
        {
            if (!string.IsNullOrWhiteSpace(parameters.FilterBar))
            {
                command.Parameters.Add("filterBar", parameters.FilterBar);
            }

            // The default branch always sends cascadingFilter, even if only as an empty object.
            if (parameters.CascadingFilters != null)
                command.Parameters.Add("cascadingFilter", "{" + string.Join(",", list_cascadingFilterData!) + "}");
            else if (parameters.COP != null)
                command.Parameters.Add("cascadingFilter", "{" + string.Join(",", list_copFilterData!) + "}");
            else
                command.Parameters.Add("cascadingFilter", "{}");

            command.Parameters.Add("pathList", validPathList);
        }

        if (parameters.TimezoneOffset != null)
            command.Parameters.Add("timezoneOffset", parameters.TimezoneOffset);

        // The builder starts with "[", so a length above 1 means an object was already appended
        // and a comma is needed.
        var sb = new StringBuilder("[");
        var ipLookupTasks = new Dictionary<string, Task<string?>>();
        var ipLookupToggle = FeatureToggles.IsEnabled("IPLookup");

        // Column 0 holds the chart id. Column 1 holds object members without braces, which are
        // spliced in after the chartId member.
        await command.ExecuteReaderAsync((IDataReader reader) =>
        {
            while (reader.Read())
            {
                var chartId = reader.GetString(0);
                var data = reader.GetString(1);

                if (!string.IsNullOrWhiteSpace(data))
                {
                    mapChartToCustom.TryGetValue(chartId, out var customChartId);
                    if (string.IsNullOrWhiteSpace(customChartId))
                        customChartId = chartId;

                    // Lookups start while rows are still being read, and their results are
                    // appended only after all plain charts, so enriched charts come last. A
                    // repeated custom id replaces the earlier task, so only the last such row is
                    // kept.
                    if (ipLookupToggle && s_IpLookupChartKeys.TryGetValue(customChartId, out var keys))
                    {
                        ipLookupTasks[customChartId] = m_IpInfoService.GetIpLookups(data, keys.ipKey, keys.hostnameKey);
                    }
                    else
                    {
                        if (sb.Length > 1)
                        {
                            sb.Append(",");
                        }

                        // Data is already in JSON format.
                        sb.AppendFormat("{{\"chartId\":\"{0}\",{1}}}", customChartId, data);
                    }
                }
            }
        });

        // Await all IP lookups and inject the results
        if (ipLookupTasks.Count > 0)
        {
            // WhenAll rethrows if any lookup failed, so the later awaits only read results that
            // have already completed.
            await Task.WhenAll(ipLookupTasks.Values);

            foreach (var kvp in ipLookupTasks)
            {
                var chartId = kvp.Key;
                var enrichedData = await kvp.Value;

                if (sb.Length > 1)
                {
                    sb.Append(",");
                }

                sb.AppendFormat("{{\"chartId\":\"{0}\",{1}}}", chartId, enrichedData);
            }
        }

        sb.Append("]");
        return sb.ToString();
    }

    /// <summary>
    /// Get the signal strength ranges.
    /// If the type ID is null, returns the custom ranges. Otherwise, the preset ranges.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public string GetStrengthConfig(int? id)
    {
        var command = m_Database.StoredProcedures["xds_GetSignalStrengthRanges"];
        command.Parameters.Add("RangeTypeId", id);

        var result = command.ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(result))
            return "[]";

        // The <A> and </A> markers around the result are removed. An empty result gives an empty
        // JSON array.
        return result.Replace("<A>", "").Replace("</A>", "");
    }

    public void UpdateStrengthConfig(string configPayload)
    {
        var command = m_Database.StoredProcedures["xds_SetSignalStrengthRangesEx"];
        command.Parameters.Add("config", configPayload);
        command.ExecuteNonQuery();
    }
}
