using System;
using Dratavo.DorriRo.Service.Contracts.Insight;

namespace Dratavo.DorriRo.Service.Contracts.Reports
{
    /// <summary>
    /// A stored report with its parsed definition.
    /// </summary>
    public record Report
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string ShortLink { get; set; }

        public int? ProfileId { get; set; }

        public ProfileType? ProfileTypeId { get; set; }

        public string ProfileName { get; set; }

        public ReportType ReportType { get; set; }

        public string BaselineId { get; set; }

        public string OsId { get; set; }

        public string ConnectionName { get; set; }

        public DateTime? CreatedOn { get; set; }

        public DateTime? UpdatedOn { get; set; }

        public ReportUser Created { get; set; }

        public ReportUser Updated { get; set; }

        public int ActiveSchedules { get; set; }

        public OIReportDefinition Definition { get; set; }

        public bool CanDelete { get; set; }

        public bool ReportHasPDF { get; set; }

        public bool ReportHasCSV { get; set; }
    }
}
