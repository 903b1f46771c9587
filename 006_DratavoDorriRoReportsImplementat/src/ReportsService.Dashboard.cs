/*
 * Rewrites saved report definitions into their current form for the partial ReportsService. Data
 * usage tables get their column ids translated through lookup lists that differ by variant.
 * Element ids are either normalized by removing a trailing 32-character suffix or sanitized to at
 * most 50 characters. Pre-2026 app usage, app deployment and app spotlight definitions are passed
 * to UpgradeDefinitionConfig with a table of old-to-new chart ids, and RenameReport moves a
 * definition onto its Windows variant by appending "_w" throughout. Most helpers mutate the
 * definition passed in, while UpdateBaselineChartIds, its Windows twin and UpdatePreviewToLive
 * return copies made with record with-expressions.
 */
using Dratavo.DorriRo.Reports.Implementation.Models;
using Dratavo.DorriRo.Service.Contracts.Reports;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Dratavo.DorriRo.Reports.Implementation
{
    internal partial class ReportsService
    {
        /// <summary>
        /// Translates a data usage table's columns to current ids. Each column whose Id is a lookup
        /// key becomes a column built from its NewId alone, columns with no key are dropped, and
        /// the surviving columns keep their order. Example: DeviceName, Foo, ModelName gives
        /// McDeviceName, Model.
        /// </summary>
        private static ReportTableConfig UpdateBaselineChartIds(ReportTableConfig c)
        {
            // Keys are matched by case-sensitive string equality, and FirstOrDefault takes the
            // first entry with that key; this list has usageTetherMB but no GroupPath, unlike the
            // Windows list.
            List<TableAttributeLookup> validTableAttributes = [
                new("DeviceName", "McDeviceName"),
                new("McDeviceId", "McDeviceId"),
                new("Name", "Name"),
                new("totalUsageMB", "totalUsageMB"),
                new("totalUploadMB", "totalUploadMB"),
                new("timeCellHour", "timeCellHour"),
                new("totalMobileUsageMB", "usageCellMB"),
                new("totalWifiUsageMB", "usageWiFiMB"),
                new("totalEthernetUsageMB", "totalEthernetUsageMB"),
                new("totalDownloadMB", "totalDownloadMB"),
                new("timeWiFiHour", "timeWiFiHour"),
                new("usageWiFiMB", "usageWiFiMB"),
                new("timeRoamHour", "timeRoamHour"),
                new("usageRoamMB", "usageRoamMB"),
                new("DisplayAppName", "mostUsedApp"),
                new("mostUsedBrowser", "mostUsedBrowser"),
                new("usageTetherMB", "usageTetherMB"),
                new("timeVpnHour", "timeVpnHour"),
                new("ModelName", "Model"),
                new("ManufacturerName", "Manufacturer"),
                new("OSVersion", "OSVersion"),
            ];
            // The with-expression copies c, so the caller's config keeps its original columns;
            // only TableAttributes is replaced on the copy.
            ReportTableConfig result = c with { };

            result.TableAttributes = c.TableAttributes.Select(col =>
            {
                // An unmatched column leaves entry null, so a TableAttributes with a null Id is
                // built here and then removed by the Where filter below.
                TableAttributeLookup? entry = validTableAttributes.FirstOrDefault(t => t.Id == col.Id);
                return new TableAttributes(entry?.NewId);
            }).Where(e => e.Id != null).ToArray();
            return result;
        }
        /// <summary>
        /// Same translation as UpdateBaselineChartIds, used for the datausagetable_w baseline. Its
        /// list maps GroupPath to Name and has no usageTetherMB entry, so a tether column is
        /// dropped here.
        /// </summary>
        private static ReportTableConfig UpdateBaselineChartIdsWithWindows(ReportTableConfig c)
        {
            List<TableAttributeLookup> validTableAttributes = [
                new("DeviceName", "McDeviceName"),
                new("McDeviceId", "McDeviceId"),
                new("Name", "Name"),
                new("GroupPath", "Name"),
                new("totalUsageMB", "totalUsageMB"),
                new("totalDownloadMB", "totalDownloadMB"),
                new("totalUploadMB", "totalUploadMB"),
                new("timeCellHour", "timeCellHour"),
                new("totalMobileUsageMB", "usageCellMB"),
                new("totalWifiUsageMB", "usageWiFiMB"),
                new("totalEthernetUsageMB", "totalEthernetUsageMB"),
                new("timeWiFiHour", "timeWiFiHour"),
                new("usageWiFiMB", "usageWiFiMB"),
                new("timeRoamHour", "timeRoamHour"),
                new("usageRoamMB", "usageRoamMB"),
                new("DisplayAppName", "mostUsedApp"),
                new("mostUsedBrowser", "mostUsedBrowser"),
                new("timeVpnHour", "timeVpnHour"),
                new("ModelName", "Model"),
                new("ManufacturerName", "Manufacturer"),
                new("OSVersion", "OSVersion")
            ];
            ReportTableConfig result = c with { };

            result.TableAttributes = c.TableAttributes.Select(col =>
            {
                TableAttributeLookup? entry = validTableAttributes.FirstOrDefault(t => t.Id == col.Id);
                return new TableAttributes(entry?.NewId);
            }).Where(e => e.Id != null).ToArray();
            return result;
        }

        /// <summary>
        /// Returns a copy of e carrying the BaselineId of the dashboard chart whose Id equals e.Id.
        /// Because the match is made on Id, the Id written back is the same value and only
        /// BaselineId can change.
        /// </summary>
        private static ReportElementBase UpdatePreviewToLive(IEnumerable<DashChartConfig> dashboardConfig, ReportElementBase e)
        {
            DashChartConfig? live = dashboardConfig.FirstOrDefault(c => c.Id == e.Id);
            // When no dashboard chart has e's Id (compared case-sensitively), this throws
            // ArgumentNullException instead of returning e unchanged.
            ArgumentNullException.ThrowIfNull(live, nameof(live));
            return e with { Id = live.Id, BaselineId = live.BaselineId };
        }

        /// <summary>
        /// Rewrites in place every element whose BaselineId is datausagetable or datausagetable_w
        /// in any letter case. The caller sees the corrected tables through its own array, since
        /// nothing is returned.
        /// </summary>
        private static void FixBaselineIds(ReportElementBase[] charts)
        {
            // ToList takes the matches as a snapshot, so writing into charts during ForEach does
            // not disturb the iteration.
            charts
                .Where(chart => chart.BaselineId.Equals("datausagetable", StringComparison.OrdinalIgnoreCase) || chart.BaselineId.Equals("datausagetable_w", StringComparison.OrdinalIgnoreCase))
                .ToList()
                .ForEach(chart =>
                {
                    // The baseline picks the column list: datausagetable uses the general one and
                    // datausagetable_w the Windows one. The cast expects these elements to be
                    // ReportTableConfig, and Id and BaselineId are set again on the result from
                    // the original chart.
                    ReportElementBase chartCorrected = chart.BaselineId.ToLowerInvariant() switch
                    {
                        "datausagetable" => UpdateBaselineChartIds(chart as ReportTableConfig) with { Id = chart.Id, BaselineId = chart.BaselineId },
                        "datausagetable_w" => UpdateBaselineChartIdsWithWindows(chart as ReportTableConfig) with { Id = chart.Id, BaselineId = chart.BaselineId },
                        _ => chart,
                    };

                    // IndexOf relies on the records' value equality, so the first array element
                    // equal to chart is the one replaced; a result of -1 leaves the array
                    // unchanged.
                    int index = charts.ToList().IndexOf(chart);
                    if (index > -1)
                    {
                        charts[index] = chartCorrected;
                    }
                });
        }

        /// <summary>
        /// Makes a name usable as an id. Reserved characters become underscores, results of 50
        /// characters or fewer pass through, and longer ones are cut to 50 and made unique with
        /// idMap, which counts each prefix across calls; ids that must not collide therefore need
        /// the same dictionary.
        /// </summary>
        private static string SanitizeReportId(string name, Dictionary<string, int> idMap)
        {
            // Matches < > : " / \ | ? * ; and #; the two-second timeout bounds each match.
            Regex invalidChars = new("[<>:\"/\\\\|?*;#]", RegexOptions.None, TimeSpan.FromSeconds(2));
            // Recognizes an id already produced by the suffix step below: exactly 50 characters, a
            // hyphen, then digits.
            Regex suffixPattern = new(@"^(.{50})-(\d+)$", RegexOptions.None, TimeSpan.FromSeconds(2));
            string sanitized = invalidChars.Replace(name, "_");

            // Returning already-suffixed ids as they are keeps a second pass from cutting off the
            // suffix and numbering the id again.
            if (sanitized.Length <= 50 || suffixPattern.IsMatch(sanitized))
            {
                return sanitized;
            }

            sanitized = sanitized[..50];
            // Example: the first name cut to prefix P adds P with count 1 and returns P. The next
            // one returns P-1 and raises the count to 2, and the third returns P-2, because the
            // post-increment reads the count before raising it.
            if (!idMap.TryAdd(sanitized, 1))
            {
                sanitized = $"{sanitized}-{idMap[sanitized]++}";
            }

            return sanitized;
        }

        /// <summary>
        /// Strips the trailing 32-character suffix from the definition's ids in place. This covers
        /// data request charts, report elements and the app and page config, plus the selected tab
        /// and the child page and parameter ids when a child page exists.
        /// </summary>
        private static void NormalizeReportIds(OIReportDefinition obj)
        {
            obj.DataRequest.Charts.ForEach(chart =>
            {
                chart.Id = NormalizeReportId(chart.Id);
            });

            foreach (ReportElementBase element in obj.Charts)
            {
                element.Id = NormalizeReportId(element.Id);
            }

            obj.AppConfig.Id = NormalizeReportId(obj.AppConfig.Id);
            obj.PageConfig.Id = NormalizeReportId(obj.PageConfig.Id);

            if (obj.ChildPageConfig != null)
            {
                obj.AppConfig.SelectedTabId = NormalizeReportId(obj.AppConfig.SelectedTabId);
                obj.ChildPageConfig.Page.Id = NormalizeReportId(obj.ChildPageConfig.Page.Id);
                obj.ChildPageConfig.Params.AppId = NormalizeReportId(obj.ChildPageConfig.Params.AppId);
                obj.ChildPageConfig.Params.PageId = NormalizeReportId(obj.ChildPageConfig.Params.PageId);
                obj.ChildPageConfig.Params.TabId = NormalizeReportId(obj.ChildPageConfig.Params.TabId);
                if (obj.ChildPageConfig.Params.firstChildTabId != null)
                {
                    obj.ChildPageConfig.Params.firstChildTabId = NormalizeReportId(obj.ChildPageConfig.Params.firstChildTabId);
                }
            }
        }

        /// <summary>
        /// Removes the last underscore and everything after it when exactly 32 characters follow;
        /// those characters are not checked. Example: "chart_" plus 32 characters gives "chart",
        /// while "datausagetable_w" stays as it is because only 1 character follows the underscore.
        /// Null and empty ids come back unchanged.
        /// </summary>
        private static string NormalizeReportId(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return id;
            }

            int idx = id.LastIndexOf('_');
            int uuidLength = id.Length - idx - 1;

            // With no underscore, idx is -1 and uuidLength equals the whole length, so the idx >
            // -1 check keeps a bare 32-character id intact.
            return idx > -1 && uuidLength == 32 ? id[..idx] : id;
        }

        /// <summary>
        /// Upgrades a pre-2026 app usage definition in place. UpgradeDefinitionConfig receives the
        /// aps-to-apu chart map along with the appusage app id and appusagepage page id, and then
        /// an app table is appended with its matching data request entry. With isWithWindows, both
        /// new entries use the apuAppTable_w id.
        /// </summary>
        private static void MapPre2026Appusage(OIReportDefinition obj, bool isWithWindows = false)
        {
            Dictionary<string, string> appUsageChartMapping = new(StringComparer.OrdinalIgnoreCase) {
                { "apsDevSummary", "apuDevSummary" },
                { "apsShift", "apuTimeOfDay" },
                { "apsCategories", "apuCategory" },
                { "apsApplications", "apuOSVersion" },
                { "apsManufacturers", "apuManufacturers" },
                { "apsModel", "apuModel" },
                { "apsVisits", "apuTopTime" },
                { "apsUsage", "apuTopOpened" },
                { "apsDeviceTable", "apuDeviceTable" },
            };

            // App table chart appended to the upgraded definition.
            ReportTableConfig appTableChart = new()
            {
                Id = isWithWindows ? "apuAppTable_w" : "apuAppTable",
                BaselineId = isWithWindows ? "apuAppTable_w" : "apuAppTable",
                ElementType = "table",
                Filters = new TableFilter()
                {
                    PageSize = 50,
                    PageSkip = 0,
                    SortDirection = "desc",
                    SortAttribute = "foregroundTime"
                },
                TableAttributes =
                [
                    new TableAttributes("appName"),
                    new TableAttributes("category"),
                    new TableAttributes("visits"),
                    new TableAttributes("foregroundTime"),
                ],
            };
            // Data request side of the table: 50 entries from the start, sorted by foregroundTime
            // descending. This matches the table's PageSize, PageSkip and sort settings, and both
            // carry the same Id.
            DataRequestChartFilter appTableFilter = new(new ChartFilters()
            {
                TakeEntries = 50,
                SkipEntries = 0,
                SortAttribute = "foregroundTime",
                SortDirection = "desc",
            })
            {
                Id = isWithWindows ? "apuAppTable_w" : "apuAppTable"
            };

            // The table is added after this call, so UpgradeDefinitionConfig handles only the
            // charts already present in the definition.
            UpgradeDefinitionConfig(obj, "appusage", "appusagepage", isWithWindows, appUsageChartMapping);
            log.DebugFormat("Definition configured for AppUsage (pageId=appusagepage, windows={0}).", isWithWindows);
            obj.DataRequest.Charts.Add(appTableFilter);
            // obj.Charts is an array, so a new array is built with the app table at the end.
            obj.Charts = [.. obj.Charts, appTableChart];
            return;
        }
        /// <summary>
        /// Upgrades a pre-2026 app report whose charts may belong to app usage, app deployments or
        /// both, and returns the resulting definitions. A mixed report gives two definitions, a
        /// usage clone first and then obj upgraded for deployments. Otherwise the list holds obj
        /// alone, upgraded for deployments or, by default, for usage.
        /// </summary>
        private static List<OIReportDefinition> MapPre2026AppUsageReport(OIReportDefinition obj, bool isWithWindows = false)
        {
            log.DebugFormat("Report upgrade proccessing MapPre2026Appusage", []);
            List<OIReportDefinition> definitionsToBeReturned = [];

            // Maping the old chart ids to the new ones.
            // App Usage.
            Dictionary<string, string> updatedUsageChartIds = new(StringComparer.OrdinalIgnoreCase) {
                { "appUsageDevSummary", "apuDevSummary" },
                { "systemRegular", "apuCategory" },
                { "appOSVersion", "apuOSVersion" },
                { "appManufacturers", "apuManufacturers" },
                { "appModel", "apuModel" },
                { "foregroundTime", "apuTopTime" },
                { "visitFrequency", "apuTopOpened" },
                { "appUsageDeviceTable", "apuDeviceTable" },
                { "appUsageAppTable", "apuAppTable" }
            };

            // AppDeployments.
            Dictionary<string, string> updatedDeploymentChartIds = new(StringComparer.OrdinalIgnoreCase)
            {
                { "appUsageDevSummary", "apeDevSummary" },
                { "systemRegular", "apeCategory" },
                { "appOSVersion", "apeOSVersion" },
                { "appManufacturers", "apeManufacturers" },
                { "appModel", "apeModel" },
                { "storageSize", "apeStorage" },
                { "leastOpenedAppDays", "apeTopUnopened" },
                { "trendingInstalls", "apeTopInstalls" },
                { "appVersion", "apeTopVersions" },
                { "appUsageDeviceTable", "apeDeviceTable" },
                { "appUsageAppTable", "apeAppTable" }
            };

            // Identify the report type based on chart IDs before modification.
            bool hasUsageCharts = false;
            bool hasDeploymentCharts = false;

            // Usage charts: "visitFrequency" and "foregroundTime" are unique to app usage
            if (obj.DataRequest.Charts.Any(m => m.Id is "visitFrequency" or "foregroundTime" or "visitFrequency_w" or "foregroundTime_w"))
            {
                hasUsageCharts = true;
                log.DebugFormat("Report upgrade: detected App Usage report based on chart IDs.", []);
            }
            // Unopened-days, trending-installs, app version and storage charts, plain or with _w,
            // mark a deployment report. Ids are matched case-sensitively, and both flags may end
            // up set.
            if (obj.DataRequest.Charts.Any(p => p.Id is "leastOpenedAppDays" or "trendingInstalls_w" or "trendingInstalls" or "appVersion" or "storageSize" or "leastOpenedAppDays_w" or "appVersion_w" or "storageSize_w"))
            {
                hasDeploymentCharts = true;
                log.DebugFormat("Report upgrade: detected App Deployment report based on chart IDs.", []);
            }

            // If mixed report: create a separate usage definition.
            if (hasUsageCharts && hasDeploymentCharts)
            {
                // The usage clone is built from obj before UpgradeDefinitionConfig runs, so it
                // renames the original chart ids through the usage map and is untouched by the
                // deployment renaming.
                log.Debug("Both App Usage and App Deployment reports detected. Creating usage definition and configuring deployment definition.");

                // Create the cloned usage OIReportDefinition with updated chart IDs.
                OIReportDefinition objUsage = obj with
                {
                    DataRequest = obj.DataRequest with
                    {
                        Charts = ChangeReportIds(obj.DataRequest.Charts, updatedUsageChartIds),
                        CascadingFilters = RenameCascadingFilters(obj.DataRequest.CascadingFilters, updatedUsageChartIds)
                    },
                    Charts = RenameChartIds(obj.Charts, updatedUsageChartIds),
                    AppConfig = new ReportAppConfig()
                    {
                        Id = isWithWindows ? "appusage_w" : "appusage",
                        Type = "appusage",
                        BaselineId = isWithWindows ? "appusage_w" : "appusage"
                    },
                    PageConfig = obj.PageConfig with
                    {
                        BaselineId = isWithWindows ? "appusagepage_w" : "appusagepage",
                        Id = isWithWindows ? "appusagepage_w" : "appusagepage",
                        CascadingFilters = RenameCascadingFilters(obj.PageConfig.CascadingFilters, updatedUsageChartIds)
                    }
                };
                log.DebugFormat("Usage definition created. AppConfig Id={0}, PageConfig Id={1}", objUsage.AppConfig.Id, objUsage.PageConfig.Id);

                // Added before obj, so callers receive the usage definition first and the
                // deployment definition second.
                definitionsToBeReturned.Add(objUsage);

                // obj itself becomes the deployment definition, mutated in place.
                UpgradeDefinitionConfig(obj, "appdeployments", "appdeploymentspage", isWithWindows, updatedDeploymentChartIds);
                log.Debug("Configured definition for App Deployments.");
            }
            else if (hasDeploymentCharts)
            {
                log.Debug("Only App Deployment report detected. Configuring deployment definition.");
                UpgradeDefinitionConfig(obj, "appdeployments", "appdeploymentspage", isWithWindows, updatedDeploymentChartIds);
            }
            else
            {
                log.Debug("Only App Usage report detected (or neither). Configuring usage definition.");
                // Also reached when no chart id matched either detection list.
                UpgradeDefinitionConfig(obj, "appusage", "appusagepage", isWithWindows, updatedUsageChartIds);
            }

            // obj is always the last entry, whichever branch ran.
            definitionsToBeReturned.Add(obj);
            log.DebugFormat("Final definition added. AppConfig Id={0}, PageConfig Id={1}", obj.AppConfig?.Id, obj.PageConfig?.Id);

            return definitionsToBeReturned;
        }

        /// <summary>
        /// Upgrades an app spotlight definition in place. UpgradeDefinitionConfig receives the
        /// hyphenated-to-camel-case chart map with the app app id and the as-list page id;
        /// as-appTable maps to itself, so that id is kept.
        /// </summary>
        private static void MapAppSpotlightReport(OIReportDefinition obj, bool isWithWindows = false)
        {
            Dictionary<string, string> appSpotlightChartMapping = new(StringComparer.OrdinalIgnoreCase) {
                { "as-deviceStats", "asDeviceStats" },
                { "as-manufacturer", "asManufacturer" },
                { "as-model", "asModel" },
                { "as-osVersion", "asOsVersion" },
                { "as-usage-status", "asUsageStatus" },
                { "as-foregroundRank", "asForegroundRank" },
                { "as-foregroundTimeline", "asForegroundTS" },
                { "as-visitingDevices", "asVisitingDevices" },
                { "as-visitTimeline", "asVisitTS" },
                { "as-appVersion", "asAppVersion" },
                { "as-storage", "asStorage" },
                { "as-dataConnection", "asDataConnection" },
                { "as-dataUsage", "asDataUsage" },
                { "as-appTable", "as-appTable" },
                { "as-deviceTable", "asDeviceTable" },
            };

            UpgradeDefinitionConfig(obj, "app", "as-list", isWithWindows, appSpotlightChartMapping);
            log.DebugFormat("Definition configured for AppSpotlight (pageId=as-list, windows={0}).", isWithWindows);
        }

        /// <summary>
        /// Adds _w unless the id already ends with it in any letter case, so a second call changes
        /// nothing: "page" gives "page_w" and "page_W" stays as it is. A null id makes EndsWith
        /// throw NullReferenceException.
        /// </summary>
        private static string AppendWinSuffix(string id)
        {
            return id.EndsWith("_w", StringComparison.OrdinalIgnoreCase) ? id : $"{id}_w";
        }

        /// <summary>
        /// Moves a definition onto its Windows variant in place. It suffixes the app and page ids
        /// and baselines, every data request chart id, and each element's Id and BaselineId.
        /// Cascading filter keys, the selected tab and the child page ids are rewritten only when a
        /// child page exists.
        /// </summary>
        private static void RenameReport(OIReportDefinition obj)
        {
            // Update IDs
            obj.AppConfig.Id = AppendWinSuffix(obj.AppConfig.Id);
            obj.AppConfig.BaselineId = AppendWinSuffix(obj.AppConfig.BaselineId);
            obj.PageConfig.Id = AppendWinSuffix(obj.PageConfig.Id);
            obj.PageConfig.BaselineId = AppendWinSuffix(obj.PageConfig.BaselineId);

            foreach (DataRequestChartFilter chart in obj.DataRequest.Charts)
            {
                chart.Id = AppendWinSuffix(chart.Id);
            }

            foreach (ReportElementBase chart in obj.Charts)
            {
                chart.Id = AppendWinSuffix(chart.Id);
                chart.BaselineId = AppendWinSuffix(chart.BaselineId);
            }

            if (obj.ChildPageConfig != null)
            {
                // Rebuilds the filter dictionary with suffixed keys and sets each value's
                // FilterIdx to its new key. ToDictionary throws ArgumentException if two keys end
                // up equal, for example f and f_w both becoming f_w.
                Dictionary<string, ReportPageCascadingFilterDto> updatedCascadingFilters = obj.DataRequest.CascadingFilters.ToDictionary(
                    kvp =>
                    {
                        string updatedKey = AppendWinSuffix(kvp.Key);
                        log.DebugFormat("Remapping cascading filter key. OldKey={0}, NewKey={1}", kvp.Key, updatedKey);
                        return updatedKey;
                    },
                    kvp =>
                    {
                        ReportPageCascadingFilterDto filterModel = kvp.Value;
                        var updatedfilterIdx = AppendWinSuffix(kvp.Key);
                        filterModel.FilterIdx = updatedfilterIdx;
                        log.DebugFormat("Updated filter FilterIdx. OldKey={0}, NewIdx={1}", kvp.Key, updatedfilterIdx);
                        return filterModel;
                    }
                );
                obj.AppConfig.SelectedTabId = AppendWinSuffix(obj.AppConfig.SelectedTabId);

                // Cascading filters are saved where the report is displayed. In child reports that is the child page.
                obj.DataRequest.CascadingFilters = updatedCascadingFilters;
                // One dictionary instance is assigned to the data request, the page and the child
                // page, so a later change made through any of them shows in all three.
                obj.PageConfig.CascadingFilters = updatedCascadingFilters;
                if (obj.ChildPageConfig != null)
                {
                    obj.ChildPageConfig.Page.Id = AppendWinSuffix(obj.ChildPageConfig.Page.Id);
                    obj.ChildPageConfig.Page.BaselineId = AppendWinSuffix(obj.ChildPageConfig.Page.BaselineId);
                    obj.ChildPageConfig.Page.CascadingFilters = updatedCascadingFilters;
                    obj.ChildPageConfig.Params.AppId = AppendWinSuffix(obj.ChildPageConfig.Params.AppId);
                    obj.ChildPageConfig.Params.PageId = AppendWinSuffix(obj.ChildPageConfig.Params.PageId);
                    obj.ChildPageConfig.Params.TabId = AppendWinSuffix(obj.ChildPageConfig.Params.TabId);
                }
            }

            log.DebugFormat("Definition configured for App (pageId={0})", obj.PageConfig.Id);
        }

        /// <summary>
        /// Upgrades the tables of a pre-2026 app usage device definition. Every ReportTableConfig
        /// is copied with sorting by installCount and with the appVersionName and installCount
        /// columns added; other elements pass through as they are.
        /// </summary>
        private static void MapPre2026AppUsageDeviceReport(OIReportDefinition obj)
        {
            TableAttributes[] newStorageCols = [new("appVersionName"), new("installCount")];
            TableAttributes[] appCols = [new("name"), new("id"), new("appVersionName"), new("category"), new("visits"), new("installCount"), new("storage")];

            obj.Charts = [.. obj.Charts.Select(e =>
            {
                if (e is not ReportTableConfig table)
                {
                    return e;
                }

                // A new column is appended after the existing ones only when Contains, using
                // TableAttributes' equality, finds no equal column: name, storage gives name,
                // storage, appVersionName, installCount. A table with null TableAttributes gets
                // the whole appCols list instead. The Filters with-expression throws
                // NullReferenceException when Filters is null.
                return table with
                {
                    Filters = table.Filters with { SortAttribute = "installCount" },
                    TableAttributes = table.TableAttributes?.Concat(newStorageCols.Where(col => !table.TableAttributes.Contains(col))).ToArray() ?? appCols
                };
            })
            ];

            log.DebugFormat("Definition configured for AppUsageDevice (pageId=device-appUsage).", []);
        }
    }
}
