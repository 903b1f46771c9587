using System.Net.Http;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;

namespace Dratavo.DorriRo.Framework.MobiControl.Client
{
    /// <summary>
    /// Session-bound calls. GetPermissions takes the session id explicitly, while the public
    /// GetPermissionsAsync does not. ApplySessionId and GetSessionId let a session move between
    /// connection objects. Any call made before ApplySessionId runs with whatever session the
    /// connection already holds. GetRemoteControlData sends caller-built HttpContent as is.
    /// </summary>
    public interface IMcPrivateService : IBasicConnection
    {
        /// <summary>
        /// <param name="content">The search request.</param>
        /// <returns>
        /// Returns a collection of devices that partially match the given name.
        /// </returns>
        /// </summary>
        Task<McPage<McSearchResultItem>> GetDevicesByName(McSearchDevicesRequest content);

        /// <summary>
        /// Gets the permissions.
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="deviceId">The device identifier.</param>
        /// <returns></returns>
        Task<RCPermissions> GetPermissions(string sessionId, string deviceId);

        /// <summary>
        /// Gets the remote control data.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <returns></returns>
        Task<string> GetRemoteControlData(HttpContent content);

        /// <summary>
        /// Gets LDAP connections.
        /// </summary>
        /// <returns>LDAP Connection Root</returns>
        Task<McLdapConnectionRoot> GetLdapConnections();

        /// <summary>
        /// Gets the license information.
        /// </summary>
        /// <returns></returns>
        Task<McLicenseInfo> GetLicenseInfo();

        /// <summary>
        /// Gets the authorization information.
        /// </summary>
        /// <returns></returns>
        Task<McAuthorization> GetAuthorizationInfo();

        /// <summary>
        /// This method is a temporary solution.
        /// Used in places where client has access to a session Id but the connection object
        /// is created in a previous session.
        /// Sets the session Id into the private service.
        /// For all new developments a proper way of handling the sessions will be provided soon.
        /// </summary>
        /// <param name="sessionIdStr"></param>
        void ApplySessionId(string sessionIdStr);
 
        /// <summary>
        /// This method is a temporary solution.
        /// Used in places where a session Id needs to be shared with a client.
        /// For all new developments a proper way of handling the sessions will be provided soon.
        /// </summary>
        /// <returns></returns>
        string GetSessionId();
    }
}
