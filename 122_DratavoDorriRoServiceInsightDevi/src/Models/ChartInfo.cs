/*
 * Holds three string identifiers for a chart; nothing here validates or links them.
 */
namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;

/// <summary>
/// Chart Information
/// </summary>
public class ChartInfo
{
    public string CustomChartId { get; set; }
    public string CustomPageId { get; set; }
    public string ChartId { get; set; }
}
