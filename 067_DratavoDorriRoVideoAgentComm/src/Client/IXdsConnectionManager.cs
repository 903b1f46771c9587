using Dratavo.Comm.Protocol;

namespace Dratavo.DorriRo.VideoAgent.Comm.Client
{
    /// <summary>
    /// Owns the connections to central servers, registers on each connection and tracks which ones
    /// are active.
    /// </summary>
    public interface IXdsConnectionManager
    {
        /// <summary>
        /// Starts the server connection manager and the connection + registration loop.
        /// </summary>
        void Start();
        
        /// <summary>
        /// Stops the server connection manager.
        /// </summary>
        void Stop();
        
        /// <summary>
        /// Tries to get the <see cref="XdsConnectionContext"/> object associated with a connection.
        /// </summary>
        /// <param name="connection">An active connection</param>
        /// <returns>The active <see cref="XdsConnectionContext"/> object, or null if the connection is either not tracked or could not be found.</returns>
        XdsConnectionContext? GetConnection(ICommConnection connection);
        
        /// <summary>
        /// An event raised with true when registration with an XDS server succeeds and with false when a tracked XDS server disconnects.
        /// </summary>
        event EventHandler<bool>? OnServiceConnectionChanged;
    }
}
