using System.Collections.Generic;
using Dratavo.DorriRo.Service.Contracts.Reports;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Utils;

namespace Dratavo.DorriRo.Reports.Implementation;

/// <summary>
/// A baseline whose stored reports an upgrade reworks, and what it has become.
/// </summary>
internal record BaselineMapping(string Id, ReportType ReportType, OIPathFormat PathFormat);

internal static class Constants
{
    /// <summary>
    /// Baselines that changed, by their old id. The tree names no such baseline, so the map is
    /// empty and report upgrades keep stored baselines as they are.
    /// </summary>
    public static IReadOnlyDictionary<string, BaselineMapping> BaselineMappings { get; } = new Dictionary<string, BaselineMapping>();
}
