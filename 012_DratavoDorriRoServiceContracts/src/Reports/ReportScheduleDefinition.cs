namespace Dratavo.DorriRo.Service.Contracts.Reports
{
    /// <summary>
    /// What a schedule sends, to whom, and when (its names are those of the stored JSON).
    /// </summary>
    public class ReportScheduleDefinition
    {
        /// <summary>
        /// The time zone the frequency is counted in (a time zone id or display name).
        /// </summary>
        public string timezone { get; set; }

        public string language { get; set; }

        public string subject { get; set; }

        public string body { get; set; }

        public string[] emailTo { get; set; }

        public string emailFrom { get; set; }

        /// <summary>
        /// The formats sent, e.g. "PDF,CSV".
        /// </summary>
        public string exportAs { get; set; }

        public ReportScheduleFrequency frequency { get; set; }
    }
}
