namespace Dratavo.DorriRo.Tunnel.Service
{
    /// <summary>
    /// Implements a HTTP tunnel service.
    /// </summary>
    public interface IHttpTunnelService
    {
        /// <summary>
        /// Starts this instance.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops this instance.
        /// </summary>
        void Stop();
    }
}
