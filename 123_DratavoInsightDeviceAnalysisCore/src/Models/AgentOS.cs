namespace Dratavo.Insight.DeviceAnalysis.Core.Models;

public enum AgentOS
{
    Android = 1, Windows = 2, Linux = 4
}
