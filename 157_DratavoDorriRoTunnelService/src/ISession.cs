using System.Net;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Tunnel.Service
{
    /// <summary>
    /// Session interface.
    /// </summary>
    public interface ISession
    {
        /// <summary>
        /// Processes the specified HTTP context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        Task Process(HttpListenerContext context);
    }
}
