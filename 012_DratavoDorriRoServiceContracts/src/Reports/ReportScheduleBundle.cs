using System.Collections.Generic;

namespace Dratavo.DorriRo.Service.Contracts.Reports
{
    /// <summary>
    /// The reports a user may see with the schedules of those reports.
    /// </summary>
    public class ReportScheduleBundle
    {
        public IEnumerable<Report> Reports { get; set; }

        public IEnumerable<ReportSchedule> Schedules { get; set; }
    }
}
