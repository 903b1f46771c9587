/*
 * Defines the calls one XDS instance makes on another over a COMM connection. An anonymous
 * registration exchanges tokens. After it, the peer can push live-view flags and sync or remove
 * cached authorization codes; two of these calls are marked OneWayOperation.
 */
using Dratavo.MobiControl.DataTypes;

using System.Threading.Tasks;

namespace Dratavo.DorriRo.Framework.CommConnections.XdsToXds
{
    public interface IXdsServerCommands
    {
        /// <summary>
        /// Register the XDS instance on the remote XDS server.
        /// </summary>
        /// <returns>Response token</returns>
        [AllowAnonymous]
        Task<string> RegisterClient(Guid serverId, string token);

        [OneWayOperation]
        void UpdateLiveViewFlags(string deviceId, int summaryFlag, IEnumerable<int> sessionIds);

        void SyncAuthCode(string authCode, string accessToken, string[] cookies, string pkceChanllenge, string pkceMethod, string clientId, int timeoutMinutes);

        [OneWayOperation]
        void RemoveAuthCode(string authCode);
    }
}
