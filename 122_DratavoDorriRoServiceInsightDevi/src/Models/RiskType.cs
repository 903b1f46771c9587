/*
 * Defines risk levels; Risky shares AtRisk's value 1, so both compare equal.
 */
namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;

public enum RiskType
{
    AtRisk = 1,
    Lost,
    Risky = AtRisk
}
