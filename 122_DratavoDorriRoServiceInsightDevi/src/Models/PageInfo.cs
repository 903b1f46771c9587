/*
 * Describes one page's charts and builds two-way lookups between each chart's ChartId and
 * CustomChartId; Charts must be set before InitMaps, and both maps stay null until then.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models
{
    public class PageInfo
    {
        public Dictionary<string, string> mapChartIdToCustom { get; set; }
        public Dictionary<string, string> mapCustomIdToChart { get; set; }
        public string TenantId { get; set; }
        public string UserId { get; set; }
        public string PageId { get; set; }
        public string CustomPageId { get; set; }
        public string PageStoredProcedure { get; set; }
        public List<ChartInfo> Charts { get; set; }

        public void InitMaps()
        {
            mapChartIdToCustom = new Dictionary<string, string>();
            mapCustomIdToChart = new Dictionary<string, string>();

            // Each call rebuilds both maps; a duplicate or null id in either column throws, such
            // as two charts sharing one CustomChartId.
            foreach (ChartInfo ci in Charts)
            {
                mapCustomIdToChart.Add(ci.CustomChartId, ci.ChartId);
                mapChartIdToCustom.Add(ci.ChartId, ci.CustomChartId);
            }
        }
    }
}
