using System;
using System.Threading.Tasks;
using Dratavo.DorriRo.Service.Contracts.Insight;
using Dratavo.DorriRo.Service.Contracts.Reports;

namespace Dratavo.DorriRo.Reports.Utils
{
    /// <summary>
    /// Report permissions and output formatting.
    /// </summary>
    public interface IReportsUtils
    {
        Task<bool> HasPermissionsForReport(Guid userId, int? profileId, ProfileType? profileType, string baselineId);

        Task<bool> HasPermissionsForShareReport(Guid userId, int? profileId, ProfileType? profileType);

        string[] FormatCustomCsvs(Report report, ReportScheduleDefinition scheduleDefinition, string customCsvData);

        /// <summary>
        /// Updates the profile's setting of a custom report (whether it is pinned to the dashboard).
        /// </summary>
        Task UpdateCustomReportSetting(string name, int profileId, string baselineId, bool isPinnedToDashboard);

        /// <summary>
        /// Adds the dashboards of a definition to a custom report of the profile.
        /// </summary>
        void AddDashboardsToCustomReport(int profileId, ProfileType profileTypeId, string name, OIReportDefinition definition);
    }
}
