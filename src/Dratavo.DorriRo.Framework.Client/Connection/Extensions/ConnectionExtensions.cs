namespace Dratavo.DorriRo.Framework.Client.Connection.Extensions
{
    /// <summary>
    /// The namespace of the connection extensions. The files that import it (the live-data topic
    /// handlers) call none of its members, so it holds none.
    /// </summary>
    public static class ConnectionExtensions
    {
    }
}
