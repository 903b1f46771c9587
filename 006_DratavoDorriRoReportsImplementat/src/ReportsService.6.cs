/*
 * Turns SQL report rows into Report objects and upgrades a stored report's definition while
 * maintenance mode is on. FillFromReader copies one row into a ReportDBModel, filling defaults for
 * null columns, and hands it to RebuildReport. UpgradeReportUnderMaintenanceMode sends
 * last-known-location reports to SkipReportUpgrade. Otherwise it gets a report name, adjusts the
 * upgraded definition first by the stored report's baseline id and then by the definition's child
 * page baseline id, and may save a second report when an app usage definition is split. It returns
 * a flag, the definition, the baseline id and the name as a tuple.
 */
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Framework.Logging;
using Dratavo.DorriRo.Reports.Components.Analytics;
using Dratavo.DorriRo.Reports.Components.Reports;
using Dratavo.DorriRo.Reports.Query;
using Dratavo.DorriRo.Service.Contracts;
using Dratavo.DorriRo.Reports.Reports.AccessControl;
using Dratavo.DorriRo.Service.Contracts.Core;
using Dratavo.DorriRo.Service.Contracts.Insight;
using Dratavo.DorriRo.Service.Contracts.CustomException;
using Dratavo.DorriRo.Service.Contracts.Reports;
using Dratavo.DorriRo.Service.Contracts.Reports.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using KpiChartConfig = Dratavo.DorriRo.Service.Contracts.Reports.KpiChartConfig;
using Parameter = Dratavo.DorriRo.Service.Contracts.Reports.Parameter;
using Report = Dratavo.DorriRo.Service.Contracts.Reports.Report;
using ReportDefinition = Dratavo.DorriRo.Service.Contracts.Reports.ReportDefinition;
using ReportSort = Dratavo.DorriRo.Service.Contracts.Reports.ReportSort;
using Series = Dratavo.DorriRo.Service.Contracts.Reports.Series;

namespace Dratavo.DorriRo.Reports.Implementation
{
    internal partial class ReportsService : IReportsService
    {
        private async Task<Report> FillFromReader(SqlDataReader reader)
        {
            // Null columns get defaults: empty strings for most text, null for ProfileId,
            // ProfileTypeId, BaselineId and CreatedByName, the current local time for CreatedOn,
            // and Guid.Empty for UpdatedBy. Id, ShortLink, Name, ReportTypeId and CreatedBy are
            // read with no null check, so a null in any of them makes the read throw. CreatedBy
            // must also hold text that Guid.Parse accepts.
            var reportDBModel = new ReportDBModel
            {
                Id = reader.GetInt32("Id"),
                Definition = await reader.IsDBNullAsync("Definition", default) ? string.Empty : reader.GetString("Definition"),
                Description = await reader.IsDBNullAsync("Description", default) ? string.Empty : reader.GetString("Description"),
                ShortLink = reader.GetString("ShortLink"),
                Url = await reader.IsDBNullAsync("Url", default) ? string.Empty : reader.GetString("Url"),
                Name = reader.GetString("Name"),
                ProfileId = await reader.IsDBNullAsync("ProfileId", default) ? null : reader.GetInt32("ProfileId"),
                ProfileTypeId = await reader.IsDBNullAsync("ProfileTypeId", default) ? null : (ProfileType)reader.GetInt32("ProfileTypeId"),
                ReportType = (ReportType)reader.GetInt32("ReportTypeId"),
                BaselineId = await reader.IsDBNullAsync("BaselineId", default) ? null : reader.GetString("BaselineId"),
                CreatedBy = Guid.Parse(reader.GetString("CreatedBy")),
                CreatedByName = await reader.IsDBNullAsync("CreatedByName", default) ? null : reader.GetString("CreatedByName"),
                CreatedOn = await reader.IsDBNullAsync("CreatedOn", default) ? DateTime.Now : reader.GetDateTime("CreatedOn"),
                ConnectionName = await reader.IsDBNullAsync("ConnectionName", default) ? string.Empty : reader.GetString("ConnectionName"),
                UpdatedByName = await reader.IsDBNullAsync("UpdatedByName", default) ? string.Empty : reader.GetString("UpdatedByName"),
                UpdatedBy = await reader.IsDBNullAsync("UpdatedBy", default) ? Guid.Empty : Guid.Parse(reader.GetString("UpdatedBy"))
            };
            // RebuildReport turns the flat row model into the Report that is returned.
            Report result = await RebuildReport(reportDBModel);
            return result;
        }

        /// <summary>
        /// nonUpgradeReportsDt is used only on the skip path, and nameCount only when building the
        /// name. On the upgrade path the first tuple item is false, and the other items are the
        /// adjusted definition, the baseline id and the name.
        /// </summary>
        public async Task<ValueTuple<bool, OIReportDefinition, string, string>> UpgradeReportUnderMaintenanceMode
        (DataTable nonUpgradeReportsDt, ReportDBModel report, OIReportDefinition upgradedDefinition, string upgradedBaselineId, Dictionary<string, int> nameCount)
        {
            // These three tests are the only place that allows a null upgradedDefinition. Further
            // down, its Charts property is read directly, so the definition must be non-null from
            // then on.
            if (report.BaselineId == "location_lastknown" || report.BaselineId == "location_lastknown_w" || (((upgradedDefinition != null) ? upgradedDefinition.ChildPageConfig : null) is { Page: { BaselineId: "device-last-known" } }))
            {
                return SkipReportUpgrade(nonUpgradeReportsDt, report, upgradedDefinition, upgradedBaselineId);
            }
            else
            {
                // The name comes from the nameCount dictionary, which this call also updates. The
                // same dictionary is passed in from outside, so its counts carry over from call to
                // call. The name is returned as the fourth tuple item.
                var reportName = GetReportNameAndUpdateNameCount(report.Name, nameCount);
                GetIdsForDrillDown(upgradedDefinition);
                GetChildPageConfigNameForSoloReport(upgradedDefinition.Charts);
                // This switch keys on the baseline id of the stored report, not on
                // upgradedBaselineId, so the values reassigned below never change which case runs.
                switch (report.BaselineId)
                {
                    case "appusage":
                        {
                            // GetAppDefinitions can return several definitions. The first one
                            // becomes the upgraded definition, and its AppConfig supplies the new
                            // baseline id. When the count is anything but one, for example two,
                            // the last definition is saved as a separate report that copies the
                            // original's profile, connection, description, name and short link.
                            var list = GetAppDefinitions(upgradedDefinition, false);
                            upgradedDefinition = list.FirstOrDefault<OIReportDefinition>();
                            upgradedBaselineId = upgradedDefinition?.AppConfig.BaselineId;
                            if (list.Count != 1)
                            {
                                var report1 = new Report
                                {
                                    ProfileId = report.ProfileId,
                                    BaselineId = list.LastOrDefault<OIReportDefinition>()?.AppConfig.BaselineId,
                                    ConnectionName = report.ConnectionName,
                                    CreatedOn = report.CreatedOn,
                                    Definition = list.LastOrDefault<OIReportDefinition>(),
                                    Description = report.Description,
                                    Name = report.Name,
                                    ProfileTypeId = report.ProfileTypeId,
                                    ShortLink = report.ShortLink
                                };
                                // The new report is created under the original report's creator.
                                // If CreateReport gives back null, -1 is passed to LinkSplitReport
                                // as the new id.
                                var id = (await CreateReport(report1, report.CreatedBy))?.Id ?? -1;
                                // This links the original report's Id to the report created from
                                // the split.
                                LinkSplitReport(report.Id, id);
                            }

                            break;
                        }

                    case "appusage_w":
                        {
                            // Works like the appusage case, except that GetAppDefinitions is
                            // called with its flag set to true.
                            var list = GetAppDefinitions(upgradedDefinition, true);
                            upgradedDefinition = list.FirstOrDefault<OIReportDefinition>();
                            upgradedBaselineId = upgradedDefinition?.AppConfig.BaselineId;
                            if (list.Count != 1)
                            {
                                var report1 = new Report
                                {
                                    ProfileId = report.ProfileId,
                                    BaselineId = list.LastOrDefault<OIReportDefinition>()?.AppConfig.BaselineId,
                                    ConnectionName = report.ConnectionName,
                                    CreatedOn = report.CreatedOn,
                                    Definition = list.LastOrDefault<OIReportDefinition>(),
                                    Description = report.Description,
                                    Name = report.Name,
                                    ProfileTypeId = report.ProfileTypeId,
                                    ShortLink = report.ShortLink
                                };
                                var id = (await CreateReport(report1, report.CreatedBy))?.Id ?? -1;
                                LinkSplitReport(report.Id, id);
                            }

                            break;
                        }

                    // The shift baseline is replaced by the plain appusage baseline, and
                    // SetDataSourceIdAsAppDaily changes the definition's data source to match.
                    case "appusageshift":
                        upgradedBaselineId = "appusage";
                        SetDataSourceIdAsAppDaily(upgradedDefinition, false);
                        break;
                    // Same as the case above, with the flag set to true and the appusage_w
                    // baseline.
                    case "appusageshift_w":
                        upgradedBaselineId = "appusage_w";
                        SetDataSourceIdAsAppDaily(upgradedDefinition, true);
                        break;
                    case "location_signalstrength":
                        ReplaceDataSourceForLocationSignalStrength(upgradedDefinition);
                        break;
                    case "app":
                        int? osId = report.OsId;
                        // The single & evaluates both sides, but the result is true only when OsId
                        // has a value equal to 2. A null OsId makes GetValueOrDefault return 0, so
                        // the test is false.
                        if (osId.GetValueOrDefault() == 2 & osId.HasValue)
                        {
                            upgradedBaselineId = "app_w";
                            SetAppToWindows(upgradedDefinition);
                        }

                        break;
                }

                // This runs after the first switch, so it sees the definition as it stands after
                // any app usage split. Because of the null-conditional chain, a missing
                // definition, child page config or page matches no case.
                switch (upgradedDefinition?.ChildPageConfig?.Page?.BaselineId)
                {
                    case "as-info":
                        SetLastKnownGeoAddressDataSource(upgradedDefinition, false);
                        break;
                    case "as-info_w":
                        SetLastKnownGeoAddressDataSource(upgradedDefinition, true);
                        break;
                    case "device-appUsage":
                        SetDataSourceIdForDetailDevice(upgradedDefinition);
                        break;
                    case "device-wifi":
                        int? deviceOsId = report.OsId;
                        // Same OsId test as in the app case. Here only SetAppToWindows runs, and
                        // the baseline id stays as it is.
                        if (deviceOsId.GetValueOrDefault() == 2 & deviceOsId.HasValue)
                        {
                            SetAppToWindows(upgradedDefinition);
                        }

                        break;
                }

                // The drill-down preparation is the last change made to the definition before it
                // is packed into the tuple.
                upgradedDefinition = PrepareDrillDownToReportName(upgradedDefinition);
                return new System.ValueTuple<bool, OIReportDefinition, string, string>(false, upgradedDefinition, upgradedBaselineId, reportName);
            }
        }
    }
}
