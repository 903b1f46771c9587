namespace Dratavo.DorriRo.Framework.Client.Models
{
    /// <summary>
    /// Whether a host's services are running; stored as its number in the host table.
    /// </summary>
    public enum HostStatus
    {
        Stopped,
        Started
    }
}
