namespace Dratavo.DorriRo.Framework.SelfHost
{
    /// <summary>
    /// Whether a web service runs.
    /// </summary>
    public enum ServiceStatus
    {
        Stopped,
        Started
    }
}
