/*
 * Converts report definitions from an older format to a newer one by renaming chart, table-column
 * and cascading-filter ids, and also handles the JSON round trip for definitions. The two-argument
 * ConfigureDefinition appends four signal charts and their data-request filters when the
 * definition lacks them. The five-argument ConfigureDefinition sets app and page ids, with an "_w"
 * suffix for the windowed variant. It then runs TransformCascadingFilterType, TransformChartInfos
 * and TransformCharts over the page, child page, data request and chart collections, all with the
 * same idMap of old base id to new base id. UpgradeReport_RemoveReport records a report that will
 * not be upgraded.
 */
using log4net;
using Dratavo.DorriRo.Reports;
using Dratavo.DorriRo.Service.Contracts.Reports;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Reports.Implementation
{
    internal partial class ReportsService : IReportsService
    {
        /// <summary>
        /// One static logger shared by every method of this partial class; all conversion steps log
        /// at debug level only.
        /// </summary>
        private static readonly ILog s_log = LogManager.GetLogger(typeof(ReportsService));

        /// <summary>
        /// Shared by both SerializeReportDefinition and DeserializeReportDefinition so that a
        /// definition written out reads back the same way. Property names are camelCase and null
        /// properties are left out when writing. Numbers may arrive as JSON strings, and trailing
        /// commas are accepted. Values typed as object come back as JsonElement. Enums use
        /// camelCase string names, and integer enum values are rejected because allowIntegerValues
        /// is false.
        /// </summary>
        private static readonly JsonSerializerOptions s_serializerOptions = new JsonSerializerOptions
        {
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            WriteIndented = false,
            UnknownTypeHandling = JsonUnknownTypeHandling.JsonElement,
            AllowTrailingCommas = true,
            Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, false) }
        };

        /// <summary>
        /// Configures the specified definition.
        /// </summary>
        /// <param name="definition">The definition.</param>
        private static void ConfigureDefinition(OIReportDefinition definition)
        {
            // Baseline ids of the charts this overload guarantees are present; the same string
            // serves as both Id and BaselineId of each added chart and as the Id of its
            // data-request filter.
            var newChartIds = new[] { "ssSignalStrengthTS", "ssSignalQualityTS", "ssSignalNoiseTS", "ssSignalDropTS" };

            // Copies the array into a list so that missing charts can be appended; a null Charts
            // array is treated as empty.
            var charts = definition.Charts?.ToList() ?? new List<ReportElementBase>();
            // When DataRequest.Charts exists, this is the same list object, so the Add calls below
            // change it directly. When DataRequest is null, the list is new and is never stored
            // anywhere.
            var chartFilters = definition.DataRequest?.Charts ?? new List<DataRequestChartFilter>();

            foreach (var chartId in newChartIds)
            {
                // Presence is judged by BaselineId with case-insensitive comparison, so a chart
                // whose Id was renamed but whose BaselineId matches still counts as present and
                // nothing is added for it.
                if (!charts.Any(c => string.Equals(c.BaselineId, chartId, StringComparison.OrdinalIgnoreCase)))
                {
                    // Added charts carry only Id, BaselineId and ElementType; title, params and
                    // other properties stay unset.
                    charts.Add(new ReportElementBase { Id = chartId, BaselineId = chartId, ElementType = "chart" });
                    // A filter is added only when its chart was missing, so an existing filter
                    // with the same Id is not checked, and a second one can appear beside it.
                    chartFilters.Add(new DataRequestChartFilter(new ChartFilters()) { Id = chartId });
                }
            }

            // Written back as an array even when nothing was added, so a null Charts becomes an
            // empty array after this call.
            definition.Charts = charts.ToArray();
            if (definition.DataRequest != null)
            {
                // Reassigned only when DataRequest exists; this also covers the case where
                // DataRequest.Charts was null and the list above was created fresh.
                definition.DataRequest.Charts = chartFilters;
            }

            s_log.Debug("Definition configured for Cellular (pageId=location_signalstrength).");
        }

        #region Old Report Format Convertion Code

        /// <summary>
        /// Transforms a list of <see cref="DataRequestChartFilter"/> objects by applying a predefined ID mapping
        /// and populating default filter parameters.
        /// </summary>
        /// <param name="dataRequestChartFilters">The list of chart filters to be transformed.</param>
        /// <param name="idMap">A dictionary mapping original keys to new target keys.</param>
        /// <returns>A transformed list of <see cref="DataRequestChartFilter"/> with updated IDs and populated filter parameters.</returns>
        private static List<DataRequestChartFilter> TransformChartInfos(List<DataRequestChartFilter> dataRequestChartFilters, Dictionary<string, string> idMap)
        {
            // Per table, maps old sort-column ids to new ones. The outer key is
            // "oldBaseId-newBaseId", built as compositeKey below. Both levels compare
            // case-insensitively. This map covers only the single SortAttribute of a data-request
            // filter. The larger map in TransformCharts covers table columns.
            Dictionary<string, Dictionary<string, string>> columnIdMap = new(StringComparer.OrdinalIgnoreCase)
            {
                ["apsDeviceTable-apuDeviceTable"] = new(StringComparer.OrdinalIgnoreCase)
                {
                    ["McDeviceName"] = "deviceName",
                    ["McDeviceId"] = "mcDeviceId",
                    ["Name"] = "groupName",
                    ["Path"] = "groupPath",
                    ["Model"] = "model",
                    ["OSVersion"] = "osVersion",
                    ["mostUsedApp"] = "mostUsedApp",
                    ["visits"] = "visitCount",
                    ["consumedTime"] = "foregroundTime"
                },
                ["appUsageDeviceTable-apuDeviceTable"] = new(StringComparer.OrdinalIgnoreCase)
                {
                    ["McDeviceName"] = "deviceName",
                    ["McDeviceId"] = "mcDeviceId",
                    ["Name"] = "groupName",
                    ["Path"] = "groupPath",
                    ["Model"] = "model",
                    ["OSVersion"] = "osVersion",
                    ["mostUsedApp"] = "mostUsedApp",
                    ["visits"] = "visitCount",
                    ["consumedTime"] = "foregroundTime",
                    ["appVersion"] = "appVersion"
                },
                ["appUsageAppTable-apuAppTable"] = new(StringComparer.OrdinalIgnoreCase)
                {
                    ["appName"] = "appName",
                    ["visits"] = "visits",
                    ["consumedTime"] = "foregroundTime"
                },
                ["appUsageDeviceTable-apeDeviceTable"] = new(StringComparer.OrdinalIgnoreCase)
                {
                    ["McDeviceName"] = "deviceName",
                    ["McDeviceId"] = "mcDeviceId",
                    ["Name"] = "groupName",
                    ["Path"] = "groupPath",
                    ["Model"] = "model",
                    ["OSVersion"] = "osVersion",
                    ["storageFreeLastKnown"] = "availableStorage",
                    ["appsInstalled"] = "appsInstalled",
                    ["appsUnopened"] = "appsUnused"
                },
                ["appUsageAppTable-apeAppTable"] = new(StringComparer.OrdinalIgnoreCase)
                {
                    ["appName"] = "appName",
                    ["install"] = "installCount",
                    ["updates"] = "updateCount",
                    ["unopenedCount"] = "unopenedOn",
                    ["type"] = "category",
                    ["storageDisplayMB"] = "storageSize"
                }
            };
            // CHARTS that need to be filtered
            List<string> newFilterCharts = new()
            {
                "apeTopVersions",
                "apeTopUnopened",
                "apeTopInstalls",
                "apeOSVersion",
                "apeModel",
                "apeManufacturers",
                "apeTopUninstalls",
                "apeTopUpdates",
                "apuManufacturers",
                "apuModel",
                "apuOSVersion",
                "apuTopTime",
                "apuTopOpened"
            };
            // Each filter maps to exactly one output, either the original object when its id is
            // not in idMap, or a newly built filter. The result therefore has the same count and
            // order as the input.
            List<DataRequestChartFilter> newDataRequestChartFilters = dataRequestChartFilters.Select(chart =>
            {
                // A trailing "_w" marks the windowed variant. It is stripped before the idMap
                // lookup and appended again to the new id, so one idMap entry serves both
                // variants.
                var hasSuffix = chart.Id.EndsWith("_w", StringComparison.OrdinalIgnoreCase);
                // Drops the last two characters, so "appUsageDeviceTable_w" becomes
                // "appUsageDeviceTable".
                var baseId = hasSuffix ? chart.Id[..^2] : chart.Id;
                s_log.DebugFormat("Processing chart Id={0}, hasSuffix={1}, baseId={2}", chart.Id, hasSuffix, baseId);

                // idMap lookups use the dictionary's own comparer, which the caller sets, while
                // the suffix test above ignores case.
                if (!idMap.TryGetValue(baseId, out var newBaseId))
                {
                    s_log.DebugFormat("No mapping found for chart Id={0}. Skipping.", baseId);
                    // Unmapped filters pass through as the same instance, with their params left
                    // unchanged.
                    return chart;
                }

                // For example, with idMap mapping "appUsageDeviceTable" to "apuDeviceTable", the
                // key is "appUsageDeviceTable-apuDeviceTable", which selects a columnIdMap entry.
                string compositeKey = $"{baseId}-{newBaseId}";
                // ChartFilters is a reference type, so the default-filling below writes into the
                // input chart's own Params object when one exists.
                ChartFilters? filterParams = chart.Params;

                // Apply default filter parameters if chart is in new filter list.
                if (newFilterCharts.Contains(newBaseId))
                {
                    // A chart that arrived with no params gets a fresh ChartFilters so that the
                    // defaults have somewhere to go.
                    filterParams ??= new ChartFilters();

                    if (filterParams.MostLeast == null)
                    {
                        // MostLeast and TopN are filled only when null, so values the old
                        // definition set explicitly, including zero, are kept.
                        filterParams.MostLeast = 1;
                    }

                    if (filterParams.TopN == null)
                    {
                        filterParams.TopN = 5;
                    }

                    // None of the names in newFilterCharts ends in "Table", while the column
                    // branch below needs a base id ending in "Table" and a matching composite key.
                    // For the entries shown, a filter therefore goes through at most one of the
                    // two branches.
                    s_log.DebugFormat("Applied default filter params to chart Id={0}: MostLeast={1}, TopN={2}", newBaseId, filterParams.MostLeast, filterParams.TopN);
                }

                // Apply dynamic column ID mapping if applicable.
                if (baseId.EndsWith("Table", StringComparison.OrdinalIgnoreCase) &&
                    columnIdMap.ContainsKey(compositeKey))
                {
                    // Replaces the params outright, not just the sort column. Only SortAttribute,
                    // SortDirection, SkipEntries and TakeEntries carry over, and any other
                    // ChartFilters property is reset. A sort column found in the map is renamed,
                    // for example "visits" becomes "visitCount". A missing or unmapped sort column
                    // falls back to "deviceName" when the new id ends with "DeviceTable", and to
                    // "appName" otherwise.
                    filterParams = new ChartFilters
                    {
                        SortAttribute = columnIdMap[compositeKey].TryGetValue(chart.Params?.SortAttribute ?? string.Empty, out var newColumnId)
                            ? newColumnId
                            : newBaseId.EndsWith("DeviceTable")
                                ? "deviceName"
                                : "appName",
                        SortDirection = chart.Params?.SortDirection ?? default,
                        SkipEntries = chart.Params?.SkipEntries ?? default,
                        TakeEntries = chart.Params?.TakeEntries ?? default
                    };
                }

                // Determine new Id
                var newId = hasSuffix ? newBaseId + "_w" : newBaseId;
                // For example, "appUsageDeviceTable_w" with the mapping above is logged and
                // returned as "apuDeviceTable_w".
                s_log.DebugFormat("Chart remapped. Original Id={0}, New Id={1}", chart.Id, newId);

                // A new filter object is returned, so the input chart's Id itself is not renamed,
                // though its Params may have been filled in above.
                return new DataRequestChartFilter(filterParams)
                {
                    Id = newId
                };
            }).Where(item => item != null).ToList();

            // The logged count equals the input count, because mapped and unmapped filters are
            // both kept.
            s_log.DebugFormat("Transformation complete. {0} charts generated.", newDataRequestChartFilters.Count);
            return newDataRequestChartFilters;
        }

        /// <summary>
        /// Transforms cascading filter mappings based on the provided identifier map.
        /// Filters out invalid entries and retains only those matching baseline mappings.
        /// </summary>
        /// <param name="cascadingFilters">Original cascading filter dictionary to be processed.</param>
        /// <param name="idMap">A dictionary mapping original keys to new target keys.</param>
        /// <returns>A new dictionary containing filters that were successfully remapped and modified.</returns>
        private static Dictionary<string, ReportPageCascadingFilterDto> TransformCascadingFilterType(Dictionary<string, ReportPageCascadingFilterDto>? cascadingFilters, Dictionary<string, string> idMap)
        {
            // Unlike TransformChartInfos, this keeps only entries whose key can be remapped; any
            // other entry is dropped from the result.
            var filteredCascading = cascadingFilters
                .Where(kvp =>
                {
                    // Keys are expected as "prefix-chartId", optionally ending in "_w". The split
                    // is at the first '-' only, so a chart id that itself contains hyphens stays
                    // whole in parts[1].
                    var parts = kvp.Key.Split('-', 2);
                    // A key without '-' gets an empty base key; together with the length test
                    // below, such keys are always rejected.
                    var baseKey = parts.Length < 2
                        ? string.Empty
                        : parts[1].EndsWith("_w", StringComparison.OrdinalIgnoreCase)
                            ? parts[1][..^2]
                            : parts[1];

                    // For example, "x-appUsageDeviceTable_w" yields base key "appUsageDeviceTable"
                    // and is kept only if idMap contains that key.
                    var isValid = parts.Length == 2 && idMap.ContainsKey(baseKey);
                    s_log.DebugFormat("Inspecting cascading filter key={0}. PartsLength={1}, MatchInIdMap={2}", kvp.Key, parts.Length, isValid);
                    return isValid;
                })
                .ToDictionary(
                    kvp =>
                    {
                        // The key and value selectors each redo the split and suffix handling from
                        // the filter step. The key selector and the value selector must build the
                        // same string, since it serves as both the dictionary key and FilterIdx.
                        var parts = kvp.Key.Split('-', 2);
                        var hasSuffix = parts[1].EndsWith("_w", StringComparison.OrdinalIgnoreCase);
                        var baseKey = hasSuffix ? parts[1][..^2] : parts[1];
                        // Safe to index directly, because the Where step already confirmed this
                        // key exists in idMap.
                        var mappedValue = idMap[baseKey];
                        // The prefix and any "_w" suffix are kept and only the middle part is
                        // renamed: "x-appUsageDeviceTable_w" becomes "x-apuDeviceTable_w". If two
                        // old keys map to the same new key, ToDictionary throws ArgumentException.
                        var newKey = parts[0] + "-" + mappedValue + (hasSuffix ? "_w" : "");
                        s_log.DebugFormat("Remapping cascading filter key. OldKey={0}, NewKey={1}", kvp.Key, newKey);
                        return newKey;
                    },
                    kvp =>
                    {
                        // The value taken from the input entry is reused, not copied, so FilterIdx
                        // is set on it.
                        var filter = kvp.Value;
                        var parts = kvp.Key.Split('-', 2);
                        var hasSuffix = parts[1].EndsWith("_w", StringComparison.OrdinalIgnoreCase);
                        var baseKey = hasSuffix ? parts[1][..^2] : parts[1];
                        var mappedValue = idMap[baseKey];
                        // Built exactly as the new dictionary key, so each kept filter's FilterIdx
                        // matches the key it is stored under.
                        var newIdx = parts[0] + "-" + mappedValue + (hasSuffix ? "_w" : "");
                        filter.FilterIdx = newIdx;
                        s_log.DebugFormat("Updated filter FilterIdx. OldKey={0}, NewIdx={1}", kvp.Key, newIdx);
                        return filter;
                    }
                );

            // This count can be lower than the input count because unmapped keys were filtered
            // out.
            s_log.DebugFormat("Cascading filter transformation complete. {0} filters updated.", filteredCascading.Count);
            return filteredCascading;
        }

        /// <summary>
        /// Transforms the report charts by applying the identifier map.
        /// </summary>
        /// <param name="charts">Array of report element bases to transform.</param>
        /// <param name="idMap">Dictionary mapping original IDs to new IDs.</param>
        /// <returns>An array of transformed report element bases.</returns>
        private static ReportElementBase[] TransformCharts(ReportElementBase[] charts, Dictionary<string, string> idMap)
        {
            // Manually maintained column mappings
            Dictionary<string, Dictionary<string, string>> columnIdMap = new(StringComparer.OrdinalIgnoreCase)
            {
                ["apsDeviceTable-apuDeviceTable"] = new(StringComparer.OrdinalIgnoreCase)
                {
                    ["McDeviceName"] = "deviceName",
                    ["McDeviceId"] = "mcDeviceId",
                    ["Name"] = "groupName",
                    ["Path"] = "groupPath",
                    ["Model"] = "model",
                    ["OSVersion"] = "osVersion",
                    ["mostUsedApp"] = "mostUsedApp",
                    ["visits"] = "visitCount",
                    ["consumedTime"] = "foregroundTime"
                },
                ["appUsageDeviceTable-apuDeviceTable"] = new(StringComparer.OrdinalIgnoreCase)
                {
                    ["McDeviceName"] = "deviceName",
                    ["McDeviceId"] = "mcDeviceId",
                    ["Name"] = "groupName",
                    ["Path"] = "groupPath",
                    ["Model"] = "model",
                    ["OSVersion"] = "osVersion",
                    ["mostUsedApp"] = "mostUsedApp",
                    ["visits"] = "visitCount",
                    ["consumedTime"] = "foregroundTime",
                    ["appVersion"] = "appVersion"
                },
                ["appUsageAppTable-apuAppTable"] = new(StringComparer.OrdinalIgnoreCase)
                {
                    ["appName"] = "appName",
                    ["visits"] = "visits",
                    ["consumedTime"] = "foregroundTime",
                    ["consumedTimeInMillisecs"] = "foregroundTime"
                },
                ["appUsageDeviceTable-apeDeviceTable"] = new(StringComparer.OrdinalIgnoreCase)
                {
                    ["McDeviceName"] = "deviceName",
                    ["McDeviceId"] = "mcDeviceId",
                    ["Name"] = "groupName",
                    ["Path"] = "groupPath",
                    ["Model"] = "model",
                    ["OSVersion"] = "osVersion",
                    ["storageFreeLastKnown"] = "availableStorage",
                    ["appsInstalled"] = "appsInstalled",
                    ["appsUnopened"] = "appsUnused"
                },
                ["appUsageAppTable-apeAppTable"] = new(StringComparer.OrdinalIgnoreCase)
                {
                    ["appName"] = "appName",
                    ["install"] = "installCount",
                    ["updates"] = "updateCount",
                    ["unopenedCount"] = "unopenedOn",
                    ["type"] = "category",
                    ["storageDisplayMB"] = "storageSize"
                },
                ["as-deviceTable-asDeviceTable"] = new(StringComparer.OrdinalIgnoreCase)
                {
                    ["McDeviceName"] = "McDeviceName",
                    ["McDeviceId"] = "McDeviceId",
                    ["GroupName"] = "GroupName",
                    ["GroupPath"] = "GroupPath",
                    ["Model"] = "Model",
                    ["Manufacturer"] = "Manufacturer",
                    ["OSVersion"] = "OSVersion",
                    ["AverageVisitTime"] = "AverageVisitTime",
                    ["timesLaunched"] = "timesLaunched",
                    ["consumedTimeInMillisecs"] = "consumedTime",
                    ["appVersion"] = "appVersion"
                }
            };
            // CHARTS that need to be filtered
            List<string> newFilterCharts = new()
            {
                "apeTopVersions",
                "apeTopUnopened",
                "apeTopInstalls",
                "apeOSVersion",
                "apeModel",
                "apeManufacturers",
                "apeTopUninstalls",
                "apeTopUpdates",
                "apuManufacturers",
                "apuModel",
                "apuOSVersion",
                "apuTopTime",
                "apuTopOpened"
            };

            // Every chart yields a new ReportElementBase, mapped or not, so the output keeps the
            // input's count and order. The lookup uses the full Id, with no "_w" handling, unlike
            // the filter and cascading-filter transforms.
            List<ReportElementBase> newCharts = charts.Select(c =>
            {
                // Attempt to apply the ID mapping
                if (idMap.TryGetValue(c.Id, out var newId))
                {
                    // Same "oldId-newId" form as in TransformChartInfos. Because the two ids are
                    // simply joined, a hyphen inside an old id such as "as-deviceTable" still
                    // forms a valid key.
                    string compositeKey = $"{c.Id}-{newId}";

                    // TableAttributes is a reference type, so filling MostLeast and TopN below
                    // writes into the input chart's Params when it is not null.
                    TableAttributes? newParams = c.Params;

                    // If this chart corresponds to one of the specified new filter charts, force filter parameters:
                    if (newFilterCharts.Contains(newId))
                    {
                        // Initialize or update filter parameters.
                        newParams ??= new TableAttributes();
                        // If MostLeast is not provided, default to 1.
                        if (!newParams.MostLeast.HasValue)
                        {
                            // MostLeast and TopN are set only when they have no value, so explicit
                            // settings survive.
                            newParams.MostLeast = 1;
                        }
                        // If TopN is not provided, default to 5.
                        if (!newParams.TopN.HasValue)
                        {
                            newParams.TopN = 5;
                        }
                    }

                    // Apply the dynamic column map for table elements identified by a composite key
                    if (c.ElementType == "table" && c.Params?.Columns.Count > 0
                        && columnIdMap.ContainsKey(compositeKey))
                    {
                        // Runs only for elements whose type is exactly "table" (case-sensitive)
                        // and that have at least one column; a null Params makes the comparison
                        // false. It builds fresh params: columns and sort attributes with a null
                        // Id are dropped, ids found in the map are renamed, and other ids are
                        // kept. Name is looked up in the device or app column map, chosen by
                        // whether the new id ends with "DeviceTable", using an empty string when
                        // Name is null. Only the six listed properties are set.
                        newParams = new()
                        {
                            Columns = c.Params?.Columns.Where(i => i.Id is not null).Select(i => columnIdMap[compositeKey].TryGetValue(i.Id!, out var newColumnId) ? new TableColumn { Id = newColumnId } : new TableColumn { Id = i.Id }).ToList() ?? new(),
                            SortAttributes = c.Params?.SortAttributes.Where(i => i.Id is not null).Select(i => columnIdMap[compositeKey].TryGetValue(i.Id!, out var newColumnId) ? new TableColumn { Id = newColumnId } : new TableColumn { Id = i.Id }).ToList() ?? new(),
                            SortDirection = c.Params.SortDirection,
                            MostLeast = c.Params.MostLeast,
                            Name = newId.EndsWith("DeviceTable") ? DeviceTableColumnIdMap[c.Params.Name ?? string.Empty] : AppTableColumnIdMap[c.Params.Name ?? string.Empty],
                            TopN = c.Params?.TopN
                        };
                    }

                    // Return a new instance with the mapped ID.
                    return new ReportElementBase
                    {
                        BaselineId = c.BaselineId,
                        DatapointKey = c.DatapointKey?.Replace(c.Id, newId),
                        ElementType = c.ElementType,
                        Eventlogs = c.Eventlogs,
                        Footnote = c.Footnote,
                        Id = newId,
                        IsKioskOnly = c.IsKioskOnly,
                        Params = newParams,
                        Title = c.Title
                    };
                }

                // If no mapping is found, return a new instance with the same properties.
                return new ReportElementBase
                {
                    BaselineId = c.BaselineId,
                    DatapointKey = c.DatapointKey,
                    ElementType = c.ElementType,
                    Eventlogs = c.Eventlogs,
                    Footnote = c.Footnote,
                    Id = c.Id,
                    IsKioskOnly = c.IsKioskOnly,
                    Params = c.Params?.Columns.Count > 0 ? new()
                    {
                        Columns = c.Params?.Columns.Where(i => i.Id is not null).Select(i => new TableColumn { Id = i.Id }).ToList() ?? new(),
                        SortAttributes = c.Params?.SortAttributes.Where(i => i.Id is not null).Select(i => new TableColumn { Id = i.Id }).ToList() ?? new(),
                        SortDirection = c.Params.SortDirection,
                        MostLeast = c.Params.MostLeast,
                        Name = c.Id.EndsWith("DeviceTable") ? DeviceTableColumnIdMap[c.Params.Name ?? string.Empty] : AppTableColumnIdMap[c.Params.Name ?? string.Empty],
                        TopN = c.Params?.TopN
                    } : c.Params,
                    Title = c.Title
                };
            }).Where(item => item != null).ToList();

            // The logged count always equals the input array's length.
            s_log.DebugFormat("Chart transformation complete. {0} charts generated.", newCharts.Count);
            // Returned as a new array; the caller assigns it back to the definition's Charts.
            return newCharts.ToArray();
        }

        /// <summary>
        /// Configures the definition.
        /// </summary>
        /// <param name="upgradedDefinition">The upgraded definition.</param>
        /// <param name="appId">The application identifier.</param>
        /// <param name="pageId">The page identifier.</param>
        /// <param name="isWindow">if set to <c>true</c> [is window].</param>
        /// <param name="idMap">The identifier map.</param>
        private static void ConfigureDefinition(OIReportDefinition upgradedDefinition, string appId, string pageId, bool isWindow, Dictionary<string, string> idMap)
        {
            // The windowed variant adds "_w" to both ids, so appId "x" becomes "x_w". This matches
            // the suffix the transforms expect on chart and filter ids.
            string transformedAppId = isWindow ? (appId + "_w") : appId;
            string transformedPageId = isWindow ? (pageId + "_w") : pageId;

            s_log.DebugFormat("Configuring definition for AppType={0}, PageId={1}, Windows={2}", appId, pageId, isWindow);

            // Update AppConfig properties
            upgradedDefinition.AppConfig.Id = transformedAppId;
            // Type keeps the bare appId even when Id and BaselineId carry the "_w" suffix.
            upgradedDefinition.AppConfig.Type = appId;
            upgradedDefinition.AppConfig.BaselineId = transformedAppId;

            // Update PageConfig properties
            upgradedDefinition.PageConfig.Id = transformedPageId;
            // Page ids follow the same rule as the app ids above: Id and BaselineId are equal,
            // with the suffix when isWindow is true.
            upgradedDefinition.PageConfig.BaselineId = transformedPageId;

            // Transform cascading filters for the page.
            upgradedDefinition.PageConfig.CascadingFilters = TransformCascadingFilterType(upgradedDefinition.PageConfig.CascadingFilters, idMap);
            // The replaced dictionary holds only remapped entries, so this count may be smaller
            // than before.
            s_log.DebugFormat("PageConfig.CascadingFilters remapped. Count={0}", upgradedDefinition.PageConfig.CascadingFilters.Count);

            // Transform the child page cascading filter.
            if (upgradedDefinition?.ChildPageConfig != null)
            {
                // Child page filters are remapped only when a child page config exists, using the
                // same idMap as the main page.
                upgradedDefinition.ChildPageConfig.Page.CascadingFilters = TransformCascadingFilterType(upgradedDefinition.ChildPageConfig.Page.CascadingFilters, idMap);
                s_log.DebugFormat("ChildPageConfig.Page.CascadingFilters remapped. Count={0}", upgradedDefinition.ChildPageConfig.Page.CascadingFilters.Count);
            }

            s_log.DebugFormat("AppConfig set: Id={0}, Type={1}, BaselineId={2}", upgradedDefinition.AppConfig.Id, upgradedDefinition.AppConfig.Type, upgradedDefinition.AppConfig.BaselineId);
            s_log.DebugFormat("PageConfig set: Id={0}, BaselineId={1}", upgradedDefinition.PageConfig.Id, upgradedDefinition.PageConfig.BaselineId);

            // Update DataRequest charts and cascading filters through common transformations.
            upgradedDefinition.DataRequest.Charts = TransformChartInfos(upgradedDefinition.DataRequest.Charts, idMap);
            // Data-request filters keep their count, since unmapped ones pass through unchanged.
            s_log.DebugFormat("DataRequest.Charts remapped. Count={0}", upgradedDefinition.DataRequest.Charts.Count);

            // Data-request cascading filters are remapped like the page ones, with unmapped keys
            // dropped.
            upgradedDefinition.DataRequest.CascadingFilters = TransformCascadingFilterType(upgradedDefinition.DataRequest.CascadingFilters, idMap);
            s_log.DebugFormat("DataRequest.CascadingFilters remapped. Count={0}", upgradedDefinition.DataRequest.CascadingFilters.Count);

            // The displayed charts are remapped last. The step reads only Charts and idMap, so its
            // result does not depend on the transforms before it.
            upgradedDefinition.Charts = TransformCharts(upgradedDefinition.Charts, idMap);
            s_log.DebugFormat("Charts remapped. Count={0}", upgradedDefinition.Charts.Length);

            s_log.DebugFormat("Definition configuration complete for AppType={0}, PageId={1}", appId, pageId);
        }

        /// <summary>
        /// Serializes a given report definition into a JSON string.
        /// </summary>
        /// <param name="definition">The report definition to serialize.</param>
        /// <returns>The JSON string representation of the report definition.</returns>
        private static string SerializeReportDefinition(OIReportDefinition definition)
        {
            // Uses the shared options, so property names come out camelCase, enums are written as
            // strings, and null properties are omitted.
            return JsonSerializer.Serialize(definition, s_serializerOptions);
        }

        /// <summary>
        /// Deserializes a given JSON string into a report definition.
        /// </summary>
        /// <param name="definitionJson">The JSON string representation of the report definition.</param>
        /// <returns>The deserialized report definition.</returns>
        private static OIReportDefinition? DeserializeReportDefinition(string definitionJson)
        {
            // Returns null when the JSON text is the literal null; malformed JSON or an integer
            // enum value causes System.Text.Json to throw JsonException.
            return JsonSerializer.Deserialize<OIReportDefinition>(definitionJson, s_serializerOptions);
        }

        /// <summary>
        /// Marks the report as not upgraded during the report upgrade.
        /// </summary>
        /// <param name="currentState">The current upgrade state.</param>
        private static (bool nonUpgradeReport, OIReportDefinition upgradedDefinition, string upgradedBaselineId, string reportName) UpgradeReport_RemoveReport((DataTable nonUpgradeReportsDt, OIReportDefinitionDto report, OIReportDefinition definition, OIReportDefinition upgradedDefinition, string upgradedBaselineId, string heatmapKey) currentState)
        {
            // Adds a row holding the report's Id to the table that collects reports not upgraded;
            // the table is the caller's and is changed in place.
            currentState.nonUpgradeReportsDt.Rows.Add(currentState.report.Id);
            s_log.DebugFormat("Report upgrade remove report: {0}", currentState.report.Id);
            // The first element, true, flags the report as not upgraded. The upgraded definition
            // and baseline id are passed through unchanged, and the name comes from the report.
            return new(true, currentState.upgradedDefinition, currentState.upgradedBaselineId, currentState.report.Name);
        }

        #endregion // Old Report Format Convertion Code
    }

}
