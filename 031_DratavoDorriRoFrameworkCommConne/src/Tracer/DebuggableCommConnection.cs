namespace Dratavo.DorriRo.Framework.CommConnections.Common.Tracer
{
    /// <summary>
    /// Selects which debug level from the settings a manager applies.
    /// </summary>
    public enum DebuggableCommConnection
    {
        Xds = 0,
        Landanix = 1
    }
}
