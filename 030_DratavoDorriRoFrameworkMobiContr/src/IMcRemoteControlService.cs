using System.Security.Principal;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;

namespace Dratavo.DorriRo.Framework.MobiControl
{
    /// <summary>
    /// Handles remote control permissions and sessions. A null connection id means the default
    /// connection.
    /// </summary>
    public interface IMcRemoteControlService
    {
        /// <summary>
        /// Gets the user's permissions to view and control a device remotely, with optional additional information for screen size and colour.
        /// </summary>
        /// <param name="session">The DorriRo session</param>
        /// <param name="deviceId">The GUID of the device on MobiControl</param>
        /// <returns>The permissions, plus additional info if available</returns>
        Task<RCPermissions> GetRemoteControlPermissions(IIdentity session, string deviceId, int? mcConnectionId = null);

        /// <summary>
        /// Requests a new remote control session from MobiControl.
        /// </summary>
        /// <param name="session">The DorriRo session</param>
        /// <param name="mcDeviceId">The GUID of the device on MobiControl</param>
        /// <returns>The loopback path to use to connect to the remote control service</returns>
        Task<string> CreateRemoteControlSession(IIdentity session, string mcDeviceId, int? mcConnectionId = null);
    }
}
