using Dratavo.DorriRo.Service.Contracts.Insight;

namespace Dratavo.DorriRo.Service.Contracts.Reports
{
    /// <summary>
    /// The parts of a report that decide who may change its schedules.
    /// </summary>
    public class ReportPermissionSegment
    {
        public int ReportId { get; set; }

        public int? ProfileId { get; set; }

        public ProfileType? ProfileTypeId { get; set; }

        public ReportType ReportType { get; set; }

        public string BaselineId { get; set; }
    }
}
