using System.Collections.Generic;

namespace Dratavo.DorriRo.Service.Contracts.Reports
{
    /// <summary>
    /// The live dashboard configuration: its apps, their pages and the pages' charts.
    /// </summary>
    public record DashboardConfig
    {
        public List<DashboardAppConfig> Apps { get; set; } = new();
    }

    public record DashboardAppConfig
    {
        public string Id { get; set; }

        public List<DashboardPageConfig> Pages { get; set; } = new();
    }

    public record DashboardPageConfig
    {
        public string Id { get; set; }

        public List<DashChartConfig> Charts { get; set; } = new();
    }
}
