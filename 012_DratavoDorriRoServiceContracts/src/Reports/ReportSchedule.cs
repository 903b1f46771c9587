using System;

namespace Dratavo.DorriRo.Service.Contracts.Reports
{
    /// <summary>
    /// A schedule that runs a report and mails its output.
    /// </summary>
    public class ReportSchedule
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int ReportId { get; set; }

        public ReportScheduleDefinition Definition { get; set; }

        /// <summary>
        /// The next run, in UTC.
        /// </summary>
        public DateTime? NextRun { get; set; }

        public DateTime? LastRun { get; set; }

        public DateTime CreatedOn { get; set; }

        public DateTime? UpdatedOn { get; set; }

        public Guid CreatedBy { get; set; }

        public Guid UpdatedBy { get; set; }

        public string CreatedByName { get; set; }
    }
}
