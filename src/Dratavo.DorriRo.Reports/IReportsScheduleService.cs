using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.DorriRo.Service.Contracts.Reports;

namespace Dratavo.DorriRo.Reports
{
    /// <summary>
    /// Stores and reads report schedules.
    /// </summary>
    public interface IReportsScheduleService
    {
        /// <summary>
        /// Gets the schedules due now whose creators may still share their reports.
        /// </summary>
        Task<IEnumerable<ReportSchedule>> GetPendingReports();

        Task<IEnumerable<ReportSchedule>> GetReportSchedules(int reportId);

        Task<IEnumerable<ReportSchedule>> GetAllSchedules(int[] reportIds, Guid userId);

        Task<ReportSchedule> GetReportScheduleById(int id);

        Task<ReportSchedule> CreateSchedule(ReportSchedule schedule, Guid createdBy);

        /// <summary>
        /// Saves the schedule; when <paramref name="isExecuting"/>, it has just run and moves on
        /// to its next run.
        /// </summary>
        Task<ReportSchedule> UpdateSchedule(ReportSchedule schedule, Guid updatedBy, bool isExecuting);

        Task<ReportPermissionSegment> GetReportByScheduleId(int scheduleId);

        Task DeleteSchedule(int reportScheduleId);

        Task<bool> CheckScheduleNameUnique(string scheduleName, int reportScheduleId);
    }
}
