using System.Collections.Generic;

namespace Dratavo.DorriRo.Service.Contracts.Reports
{
    /// <summary>
    /// What a report shows: the dashboard app and page it was made from, its chart elements and
    /// the data request behind them.
    /// </summary>
    public record OIReportDefinition
    {
        public ReportAppConfig AppConfig { get; set; }

        public ReportPageConfig PageConfig { get; set; }

        public ReportChildPageConfig ChildPageConfig { get; set; }

        public ReportElementBase[] Charts { get; set; }

        public ReportDataRequest DataRequest { get; set; }

        public List<DashChartConfig> DashChartConfigs { get; set; }

        public bool CanUpdate { get; set; } = true;
    }

    public record ReportAppConfig
    {
        public string Id { get; set; }

        public string Type { get; set; }

        public string BaselineId { get; set; }
    }

    public record ReportPageConfig
    {
        public string Id { get; set; }

        public string BaselineId { get; set; }

        public Dictionary<string, ReportPageCascadingFilterDto> CascadingFilters { get; set; }

        public ReportSelectedDevice SelectedDeviceInfo { get; set; }
    }

    public record ReportChildPageConfig
    {
        public ReportPageConfig Page { get; set; }

        public ReportChildPageParams Params { get; set; }
    }

    public record ReportChildPageParams
    {
        public string AppId { get; set; }

        public string TabId { get; set; }

        public string PageId { get; set; }
    }

    /// <summary>
    /// The data a report asks for: the filters of each chart, the cascading filters and the
    /// date range.
    /// </summary>
    public record ReportDataRequest
    {
        public List<DataRequestChartFilter> Charts { get; set; } = new();

        public Dictionary<string, ReportPageCascadingFilterDto> CascadingFilters { get; set; } = new();

        public ReportDateRange Date { get; set; }

        public int? ShiftId { get; set; }

        public ReportMcGroup McGroup { get; set; }
    }

    public record ReportDateRange
    {
        public string StartDate { get; set; }

        public string EndDate { get; set; }

        /// <summary>
        /// The named range ("Last 7 Days", "lastMonth"...) the dates follow.
        /// </summary>
        public string DateRangeType { get; set; }
    }

    public record ReportPageCascadingFilterDto
    {
        public string Key { get; set; }

        public string DataRequestKey { get; set; }

        public string FilterIdx { get; set; }

        public ReportCascade Cascade { get; set; }

        public string FilterType { get; set; }

        public ReportTag Tag { get; set; }

        public double? Timestamp { get; set; }
    }
}
