namespace Dratavo.DorriRo.Service.Contracts.Reports
{
    /// <summary>
    /// An element (chart, table, image, text) placed on a report.
    /// </summary>
    public record ReportElementBase
    {
        public string Id { get; set; }

        public string BaselineId { get; set; }

        public string ElementType { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public string ChartType { get; set; }

        public string ChartFormat { get; set; }

        public object Pos { get; set; }

        public object Data { get; set; }

        public object Rids { get; set; }

        public bool? ReportHasPDF { get; set; }

        public bool? ReportHasCSV { get; set; }

        public string Title { get; set; }

        public string DatapointKey { get; set; }

        public object Eventlogs { get; set; }

        public object Footnote { get; set; }

        public bool? IsKioskOnly { get; set; }

        /// <summary>
        /// The table settings of a table element.
        /// </summary>
        public TableAttributes Params { get; set; }
    }
}
