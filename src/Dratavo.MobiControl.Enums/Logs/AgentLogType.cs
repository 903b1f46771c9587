namespace Dratavo.MobiControl.Enums.Logs
{
    /// <summary>
    /// Kinds of agent log a device keeps.
    /// </summary>
    public enum AgentLogType
    {
    }
}
