using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.DorriRo.Service.Contracts.Reports;

namespace Dratavo.DorriRo.Reports
{
    /// <summary>
    /// Stores and reads report definitions.
    /// </summary>
    public interface IReportsService
    {
        /// <summary>
        /// Gets the reports the user may see.
        /// </summary>
        Task<IEnumerable<Report>> GetAllReports(Guid currentUser);

        /// <summary>
        /// Gets the reports of the filter's profile and dashboard that the user may see.
        /// </summary>
        Task<IEnumerable<Report>> GetReports(FilterModel filter, Guid userId);

        /// <summary>
        /// Gets a report, or null when there is none.
        /// </summary>
        Task<Report> GetReport(int reportId, Guid userId);

        /// <summary>
        /// Builds a report from its stored form.
        /// </summary>
        Task<Report> RebuildReport(ReportDBModel model);

        Task<Report> CreateReport(Report reportin, Guid createdBy);

        Task<Report> UpdateReport(string reportId, Report updatedReport, Guid updatedBy);

        Task<bool> DeleteReport(int reportId);

        /// <summary>
        /// Gets the stored reports that an upgrade converts.
        /// </summary>
        Task<ReportDBModel[]> GetUpgradeableReports();

        Task UpgradeReport(ReportDBModel[] reports, Guid updatedBy);
    }
}
