/*
 * Agent operating systems with explicit, non-consecutive values, so reordering members keeps the
 * stored numbers.
 */
namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Models;

public enum AgentOS
{
    Android = 1, Windows = 2, Linux = 4
}
