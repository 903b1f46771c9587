namespace Dratavo.DorriRo.Framework.CommConnections.Common.Tracer
{
    /// <summary>
    /// Selects which debug level from the settings a manager applies.
    /// </summary>
    public enum DebuggableCommConnection
    {
        Xds = 0,
        Landanix = 1,

        // The XDS comm server, as the self-host names it.
        Server = Xds
    }
}
