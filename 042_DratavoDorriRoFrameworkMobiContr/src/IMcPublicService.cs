using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.MobiControl.Models;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models.Roles;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models.TokenRequests;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models.Users;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models.Certificates;

namespace Dratavo.DorriRo.Framework.MobiControl.Client
{
    /// <summary>
    /// Provides public services to MobiControl.
    /// </summary>
    public interface IMcPublicService : IBasicConnection
    {
        /// <summary>
        /// The Mobicontrol version.
        /// </summary>
        Version McVersion { get; }

        /// <summary>
        /// Searches all the users.
        /// </summary>
        /// <returns>
        /// Returns a collection of users that partially match the given name.
        /// </returns>
       Task<IEnumerable<McApplicationUserModel>> SearchUsers(string searchText, string[] memberOf);

        /// <summary>
        /// Gets the groups by user name.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <returns></returns>
      Task<IEnumerable<MobiControlUserGroup>> GetGroupsByUserName(string userName);

        /// <summary>
        /// Gets the device compatibility report for the given device family.
        /// </summary>
        /// <param name="actionInfo">Device Family and action identifier</param>
        /// <returns>McDeviceActionCompatibilityReport</returns>
        Task<McDeviceActionCompatibilityReport> GetCompatibility(McCompatibilityActionInfo actionInfo);

        /// <summary>
        /// Gets the device compatibility report for the given device family along with context info.
        /// </summary>
        /// <param name="actionInfo">Device Family, action identifier & context</param>
        /// <returns>McDeviceActionCompatibilityReport</returns>
        Task<McDeviceActionCompatibilityReport> GetCompatibilityWithContext(McCompatibilityActionInfo actionInfo);
        
        /// <summary>
        /// This method checks if the DeviceUser has the given access to the given device/devicegroup.
        /// </summary>
        /// <param name="permission">Name of the permission e.g. Devices.Execute</param>
        /// <param name="mcAssetType">Device/DeviceGroup/CatelogueItem</param>
        /// <param name="referenceId">MC Reference Id for the device</param>
        /// <returns></returns>
        Task<McCheckUserAccessResponse> HasPermissionToAsset(string permission, McAssetType mcAssetType, string referenceId);

        /// <summary>
        /// This method checks if the DeviceUser has the given access to the given device/devicegroup.
        /// </summary>
        /// <param name="permission">Name of the permission e.g. Devices.Execute</param>
        /// <returns></returns>
        Task<McCheckUserAccessResponse> HasPermission(string permission);

        /// <summary>
        /// Gets chat bot access from MobiControl.
        /// </summary>
        /// <returns>ChatBotAccessResult</returns>
        Task<McChatBotAccessResult> GetChatBotAccess();

        /// <summary>
        /// Gets the scripts by their scriptType, when scriptType is not passed all device action scripts will be returned.
        /// </summary>
        /// <param name="scriptType">Script type such as DeviceActionScript, DeviceActionProgram.</param>
        /// <returns>A collection of McSendScript</returns>
        /// <exception cref="McClientException">
        /// Scripts could not be retreived from mobicontrol.</exception>
        Task<IEnumerable<McSendScript>> GetDeviceActionScriptsAsync(string scriptType = null);

        /// <summary>
        /// Gets the script content
        /// </summary>
        /// <param name="referenceId"></param>
        /// <returns> McSendScript</returns>
        /// <exception cref="McClientException">
        /// Could not get the script content from mobicontrol.
        /// </exception>
        Task<McSendScript> GetDeviceScriptContentAsync(string referenceId);

        /// <summary>
        /// Updates a given user script in MobiControl.
        /// </summary>
        /// <param name="id">Device script reference Id in https://{user.Server}:{user.Port}/api/device/actionscript/updateactionscript/{ScriptReferenceId} </param>
        /// <param name="content">AESecuredPasswordString</param>
        /// <returns>HttpResponseMessage</returns>
        Task<HttpResponseMessage> UpdateActionScript(string id, string content);

        /// <summary>
        /// Deletes a given user script in MobiControl.
        /// </summary>
        /// <param name="id">Device script reference Id in https://{user.Server}:{user.Port}/api/device/actionscript/deleteactionscript/{ScriptReferenceId} </param>
        /// <returns>HttpResponseMessage</returns>
        Task<HttpResponseMessage> DeleteActionScript(string id);

        /// <summary>
        /// Add a New action script
        /// </summary>
        /// <param name="newScript"></param>
        /// <param name="replaceExisting"></param>
        /// <returns></returns>
        Task<string> AddNewActionScript(McNewScript newScript, bool replaceExisting = false);
        
        /// <summary>
        /// Searches for members in an LDAP connection;
        /// </summary>
        /// <param name="ldapConnectionName">LDAP connection name</param>
        /// <param name="searchText">Base user/group name</param>
        /// <param name="searchType"> Search both the users and groups or specify explicitly</param>
        /// <returns>a collection of users</returns>
        Task<IEnumerable<McLdapUserModel>> SearchLdap(string ldapConnectionName, string searchText, LdapSearchType searchType);

        /// <summary>
        /// Overload with a group filter and a result limit. Calls that omit the limit pass
        /// maxNumberOfUsers as 0, and the three-argument overload takes no limit at all. The
        /// meaning of 0 is left to the implementation.
        /// </summary>
        Task<IEnumerable<McLdapUserModel>> SearchLdap(string ldapConnectionName, string searchText, LdapSearchType searchType, string memberOfSid,int maxNumberOfUsers = 0);

        /// <summary>
        /// Executes the values on device.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="actionContent">Content of the send action.</param>
        /// <returns></returns>
        Task<HttpResponseMessage> ExecuteDeviceAction(string deviceId, string actionContent);

        /// <summary>
        /// Gets the device. Will not requesting to verify license if bypassLicenseCheck==TRUE
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="bypassLicenseCheck">if set to <c>true</c> [bypass license check].</param>
        /// <returns></returns>
        Task<McDeviceModel> GetDevice(string deviceId, bool bypassLicenseCheck = false);
        
        /// <summary>
        /// Gets the devices.
        /// </summary>
        /// <param name="devicePlatforms">The devicePlatforms.</param>
        /// <param name="order">SortField sortOrder</param>
        /// <param name="skip">Number of skip elements.</param>
        /// <param name="take">Number of take elements.</param>
        /// <returns></returns>
        Task<IEnumerable<McDeviceModel>> GetDevices(IEnumerable<McDevicePlatform> devicePlatforms, string order, int skip, int take);

        /// <summary>
        /// Gets devices, filtered on user the credentials of the current user.
        /// </summary>
        /// <param name="userName">Device user name</param>
        /// <param name="order">SortField sortOrder</param>
        /// <param name="skip">Number of skip elements.</param>
        /// <param name="take">Number of take elements.</param>
        /// <param name="bypassLicenseCheck">if set to <c>true</c> [bypass license check].</param>
        /// <returns></returns>
        Task<IEnumerable<McDeviceModel>> GetDevicesByUserFilter(string userName, string order, int skip, int take, bool bypassLicenseCheck);

        /// <summary>
        /// Gets the servers.
        /// </summary>
        /// <returns></returns>
        Task<McServersModel> GetServers();

        /// <summary>
        /// Submits an OAuth token request
        /// </summary>
        /// <param name="request">The token request of any type.</param>
        Task<JsonWebTokenResponse> RequestToken(MobiControlTokenRequest request);

        /// <summary>
        /// Creates a URL to be used in OAuth authorization step
        /// </summary>
        /// <param name="authCredentials">Credentials supplied by external client</param>
        /// <param name="state">Will be passed back to the external client during the callback request</param>
        /// <returns>URL string</returns>
        string GetAuthorizeUrl(JwtAudience authCredentials, string state);

        /// <summary>
        /// Gets an URI pointing to the Authorization server that is to be used by any external client
        /// </summary>
        /// <returns></returns>
        Uri GetAuthorizationServerTokenUrl();

        /// <summary>
        /// Gets the user information from the external cookie
        /// </summary>
        Task<McOAuthUserInfo> GetOAuthUserInfo();

        /// <summary>
        /// Searches for devices which match a specific text.
        /// </summary>
        /// <param name="mcSearchDevicesRequest">The search text.</param>
        /// <returns>
        /// Returns a collection of devices that partially match the given name.
        /// </returns>
        Task<IEnumerable<McDeviceModel>> SearchDevices(McPublicDevicesSearchRequest mcSearchDevicesRequest);

        /// <summary>
        /// Get device full details response
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        Task<string> GetDeviceFullDetails(string deviceId);

        /// <summary>
        /// Get device profiles as response
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        Task<string> GetDeviceProfiles(string deviceId);

        /// <summary>
        /// Get device profiles and their rules details response
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        Task<string> GetDeviceRules(string deviceId);

        /// <summary>
        /// Get device configurations detail response
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        Task<string> GetDeviceConfigs(string deviceId);

        /// <summary>
        /// Get application details response
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        Task<string> GetDeviceApplications(string deviceId);

        /// <summary>
        /// Get Provisioning profiles details response
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        Task<string> GetDeviceProvProfiles(string deviceId);

        /// <summary>
        /// Get Certificate details response
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        Task<string> GetDeviceCertificates(string deviceId);

        /// <summary>
        /// Get Content files details response
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        Task<string> GetContentFiles(string deviceId);

        /// <summary>
        /// Get device notes details response
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        Task<string> GetDeviceNotes(string deviceId);

        /// <summary>
        /// Gets a device's last known location as reported during the GPS connection event only if CLM is enabled. Will not throw license exception if bypassLicenseCheck is true
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="bypassLicenseCheck"></param>
        /// <returns></returns>
        Task<McDeviceLastKnownLocation> GetDeviceLastKnownLocation(string deviceId, bool bypassLicenseCheck);

        /// <summary>
        /// Get Quarantine File details response
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        Task<string> GetQuarantineFiles(string deviceId);

        /// <summary>
        /// Get Installed package details response
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        Task<string> GetPackages(string deviceId);

        /// <summary>
        /// Get Custom Attributes
        /// </summary>
        /// <returns></returns>
        Task<string> GetCustomAttributes();

        /// <summary>
        /// Get Custom Attributes of the Device
        /// </summary>
        /// <returns></returns>
        Task<string> GetDeviceCustomAttributes(string deviceId);

        /// <summary>
        /// Set custom attributes to the device
        /// </summary>
        /// <returns></returns>
        Task SetDeviceCustomAttributes(string deviceId, Dictionary<string, string> attributes);

        /// <summary>
        /// Get health attestation of the managed device
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        Task<string> GetHealthAttestation(string deviceId);

        /// <summary>
        /// Get Software Updates of the Apple device
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        Task<string> GetAppleSoftwareUpdates(string deviceId);

        /// <summary>
        /// Get Software Updates of the Linux device
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        Task<string> GetLinuxSoftwareUpdates(string deviceId);

        /// <summary>
        /// Gets child device groups of the given parent existing on a specific path
        /// </summary>
        Task<IEnumerable<McDeviceGroupModel>> GetDeviceGroupsAsync(string parentPath);

        /// <summary>
        /// Uploads a package.
        /// </summary>
        /// <param name="deviceFamily">The device family.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="pcgData">The PCG data.</param>
        /// <returns>McInstalledPkgInfo.</returns>
        Task<McInstalledPkgInfo> UploadPackage(string deviceFamily, string fileName, byte[] pcgData);

        /// <summary>
        /// Gets the current user principal.
        /// </summary>
        /// <returns></returns>
        Task<MobiControlPrincipal> GetCurrentUserPrincipal();

        /// <summary>
        /// Gets the user roles based on the userReferenceId.
        /// </summary>
        /// <param name="referenceId">the requsting user reference id</param>
        Task<IEnumerable<McRole>> GetUserRoles(Guid referenceId);

        /// <summary>
        /// Gets the user groups based on the userReferenceId.
        /// </summary>
        /// <param name="referenceId">the requsting user reference id</param>
        Task<IEnumerable<McRole>> GetUserGroups(Guid referenceId);
        
        /// <summary>
        /// Gets the permission roles of the authenticated user.
        /// </summary>
        Task<IEnumerable<McRole>> GetRoles();

        /// <summary>
        /// Gets the user groups of the authenticated user.
        /// </summary>
        Task<IEnumerable<McRole>> GetGroups();

        /// <summary>
        /// Updates the SSP Chat configuration in MobiControl.
        /// </summary>
        Task UpdateChatConfiguration(McChatConfiguration chatConfiguration, bool isLicenseCheck);

        /// <summary>
        /// Gets the uri of dratavo identity authority.
        /// </summary>
        /// <returns></returns>
        Task<string> GetTorreRelRootUri();

        /// <summary>
        /// Get LDAP connections.
        /// </summary>
        /// <returns></returns>
        Task<ICollection<McLdapDirectory>> GetLdapConnections();

        /// <summary>
        /// Gets the directory connections.
        /// </summary>
        Task<IEnumerable<string>> GetDirectoryConnections();

        /// <summary>
        /// Gets the remote control session identifier.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="content">The content.</param>
        /// <returns></returns>
        Task<string> CreateRemoteControlSession(string deviceId, HttpContent content);

        /// <summary>
        /// Gets the permissions.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <returns></returns>
        Task<RCPermissions> GetPermissionsAsync(string deviceId);

        /// <summary>
        /// Gets the license information.
        /// </summary>
        /// <returns>
        /// A collection which includes the licensed Dratavo console editions.
        /// </returns>
        Task<MCLicenseInfoModel> GetLicenseInfo();

        /// <summary>
        /// Gets the installed applications.
        /// </summary>
        /// <param name="mcDeviceId">The device identifier.</param>
        /// <param name="isForRc"></param>
        /// <returns></returns>
        Task<IEnumerable<McDeviceInstalledApplicationInfoContract>> GetInstalledApplications(string mcDeviceId, bool isForRc = false);

        /// <summary>
        /// Sign the certificates on the basis of the request. 
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        Task<CertificateSignResponse> SignCertificate(CertificateSignRequest request);

        /// <summary>       
        /// Updates the MobiControl File Transfer settings.
        /// </summary>
        /// <returns></returns>
        Task UpdateFileTransferParameters(McFileTransferSettings fileTransferSettings);
    }

    /// <summary>
    /// Members have implicit values, so reordering changes what a stored or sent number means.
    /// </summary>
    public enum LdapSearchType
    {
        /// <summary>
        /// Both is value 0, so an unset LdapSearchType searches users and groups together.
        /// </summary>
        Both,
        /// <summary>
        /// Restricts the search to user entries only.
        /// </summary>
        User,
        /// <summary>
        /// Restricts the search to group entries only.
        /// </summary>
        Group
    }
}
