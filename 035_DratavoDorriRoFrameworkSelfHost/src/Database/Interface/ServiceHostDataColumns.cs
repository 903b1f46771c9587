namespace Dratavo.DorriRo.Framework.SelfHost.Database.Interface
{
    /// <summary>
    /// The updatable columns of a service host, as flags naming the columns an update leaves alone.
    /// </summary>
    [System.Flags]
    public enum ServiceHostDataColumns
    {
        None = 0,
    }
}
