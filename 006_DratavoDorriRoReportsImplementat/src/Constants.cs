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
    /// Baselines that changed, by their old id. Which baselines a release changed is data this tree
    /// does not hold (only the left-out ReportsService.6.cs of another version folds the shift
    /// baselines into app usage, by its own rework), so the map is empty and report upgrades keep
    /// stored baselines as they are.
    /// </summary>
    public static IReadOnlyDictionary<string, BaselineMapping> BaselineMappings { get; } = new Dictionary<string, BaselineMapping>();
}
