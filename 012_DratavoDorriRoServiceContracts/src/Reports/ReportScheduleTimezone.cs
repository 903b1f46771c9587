namespace Dratavo.DorriRo.Service.Contracts.Reports
{
    /// <summary>
    /// A time zone a schedule can be set in.
    /// </summary>
    public class ReportScheduleTimezone
    {
        public string Key { get; set; }

        public string Id { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// The current offset from UTC, in minutes.
        /// </summary>
        public int BaseUtcOffset { get; set; }

        public string DisplayName { get; set; }

        public string StandardName { get; set; }

        public string DaylightName { get; set; }

        public string RegionCode { get; set; }

        public bool SupportsDaylightSavingTime { get; set; }
    }
}
