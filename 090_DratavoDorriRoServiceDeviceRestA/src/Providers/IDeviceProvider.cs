namespace Dratavo.DorriRo.Service.Device.RestApi.Providers
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Runtime.CompilerServices;
    using System.Security.Principal;
    using System.Threading.Tasks;

    using Dratavo.DorriRo.Framework.Client.Models;
    using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
    using Dratavo.DorriRo.Service.Contracts.Device;

    /// <summary>
    /// The device provider.
    /// </summary>
    public interface IDeviceProvider
    {
        /// <summary>
        /// Gets all devices.
        /// </summary>
        /// <param name="bypassLicenseCheck">Whether to bypass the license check. A device must be managed for one to be returned.</param>
        /// <returns>The list of devices.</returns>
        Task<IEnumerable<DeviceModel>> GetDevicesAsync(bool bypassLicenseCheck = false);

        /// <summary>
        /// Gets the devices.
        /// </summary>
        /// <param name="deviceIds">The device identifiers.</param>
        /// <param name="bypassLicenseCheck">Whether to bypass the license check. A device must be managed for one to be returned.</param>
        /// <returns>The list of devices.</returns>
        Task<IEnumerable<DeviceModel>> GetDevicesAsync(IEnumerable<string> deviceIds, bool bypassLicenseCheck = false);

        /// <summary>
        /// Gets the devices.
        /// </summary>
        /// <param name="deviceIds">The device identifiers.</param>
        /// <param name="connectionIds">The connection identifiers to use for the retrieve.</param>
        /// <param name="bypassLicenseCheck">Whether to bypass the license check. A device must be managed for one to be returned.</param>
        /// <param name="assumeRoleTokenId">The assume role token to use for requests.</param>
        /// <returns>The list of devices.</returns>
        Task<IEnumerable<DeviceModel>> GetDevicesAsync(IEnumerable<string> deviceIds, IEnumerable<string> connectionIds, bool bypassLicenseCheck = false, string assumeRoleTokenId = null);

        /// <summary>
        /// Gets the devices.
        /// </summary>
        /// <param name="deviceFamilies">The device families.</param>
        /// <param name="mcConnectionId">The MC connection to use for the retrieve</param>
        /// <param name="connectionIds">The connection identifiers to use for the retrieve.</param>
        /// <param name="order">The order to sort by.</param>
        /// <param name="skip">The number of devices to skip.</param>
        /// <param name="take">The number of devices to take, after skipping.</param>
        /// <returns>The list of devices.</returns>
        Task<IEnumerable<DeviceModel>> GetDevicesByFamilyAsync(IEnumerable<string> deviceFamilies, int? mcConnectionId, IEnumerable<string> connectionIds, SortOrderCollection<McDeviceModel> order, int? skip, int? take);

        /// <summary>
        /// Gets the devices.
        /// </summary>
        /// <param name="deviceName">The device name.</param>
        /// <param name="excludeIds">The device ids that should be excluded from the search.</param>
        /// <param name="maxResults">The maximum number of results in the returned list. This limit may result in less responses than there are available.</param>
        /// <returns>The list of devices.</returns>
        Task<IEnumerable<DeviceModel>> GetDevicesByNameAsync(string deviceName, IEnumerable<string> excludeIds, int maxResults);

        /// <summary>
        /// Gets the devices by username using target tenant connection.
        /// </summary>
        /// <param name="userName">The username.</param>
        /// <param name="mcConnectionId">The MC connection to use for the retrieve</param>
        /// <param name="connectionIds">The connection identifiers to use for the retrieve. This is not used for Dapper queries.</param>
        /// <param name="order">The order to sort by.</param>
        /// <param name="skip">The number of devices to skip.</param>
        /// <param name="take">The number of devices to take, after skipping.</param>
        /// <param name="bypassLicenseCheck">True if license check should be bypassed.</param>
        /// <returns>The list of devices.</returns>
        Task<IEnumerable<McDeviceModel>> GetDevicesByUserNameAsync(string userName, int? mcConnectionId, IEnumerable<string> connectionIds, SortOrderCollection<McDeviceModel> order, int? skip, int? take, bool bypassLicenseCheck = false);

        /// <summary>
        /// Gets the devices.
        /// </summary>
        /// <param name="deviceName">The device name.</param>
        /// <param name="excludeIds">The device ids that should be excluded from the search.</param>
        /// <param name="maxResults">The maximum number of results in the returned list. This limit may result in less responses than there are available.</param>
        /// <param name="connectionIds">The connection identifiers to use for the retrieve.</param>
        /// <returns>The list of devices.</returns>
        Task<IEnumerable<DeviceModel>> GetDevicesByNameAsync(string deviceName, IEnumerable<string> excludeIds, int maxResults, IEnumerable<string> connectionIds);

        /// <summary>
        /// Gets the devices.
        /// </summary>
        /// <param name="deviceName">The device name to search.</param>
        /// <param name="mcConnectionId">The MC connection to use for the retrieve</param>
        /// <param name="connectionIds">The connection identifiers to use for the retrieve.</param>
        /// <param name="order">The order to sort by.</param>
        /// <param name="skip">The number of devices to skip.</param>
        /// <param name="take">The number of devices to take, after skipping.</param>
        /// <returns>The list of devices.</returns>
        Task<IEnumerable<DeviceModel>> GetDevicesByNameAsync(string deviceName, int? mcConnectionId, IEnumerable<string> connectionIds, SortOrderCollection<McDeviceModel> order, int? skip, int? take);

        /// <summary>
        /// Gets the device last known location.
        /// </summary>
        /// <param name="deviceId">The device id.</param>
        /// <param name="connectionIds">The connection identifiers to use for the retrieve.</param>
        /// <param name="bypassLicenseCheck">Whether to bypass the license check. A device must be managed for one to be returned.</param>
        /// <returns>The last know location of the device.</returns>
        Task<McDeviceLastKnownLocation> GetDeviceLastKnownLocationAsync(string deviceId, IEnumerable<string> connectionIds, bool bypassLicenseCheck = false);

        /// <summary>
        /// Gets a list of the device action scripts.
        /// </summary>
        /// <param name="connectionId">The connection identifier to use for the retrieve.</param>
        /// <param name="scriptType">Defines which type of script content to return.</param>
        /// <param name="bypassLicenseCheck">Whether to bypass the license check. A device must be managed for one to be returned.</param>
        /// <param name="assumeRoleTokenId">The assume role token to use for requests.</param>
        /// <returns>An list of the device action scripts.</returns>
        Task<IEnumerable<McSendScript>> GetDeviceActionScriptsAsync(string connectionId, string scriptType = null, bool bypassLicenseCheck = false, string assumeRoleTokenId = null);

        /// <summary>
        /// Gets a device script.
        /// </summary>
        /// <param name="referenceId">The reference id of the script.</param>
        /// <param name="connectionId">The connection web service to use for the retrieve. If blank, the device or default connection will be used.</param>
        /// <param name="bypassLicenseCheck">Whether to bypass the license check. A device must be managed for one to be returned.</param>
        /// <param name="assumeRoleTokenId">The assume role token to use for requests.</param>
        /// <returns>A device script.</returns>
        Task<McSendScript> GetDeviceScriptAsync(string referenceId, string connectionId = null, bool bypassLicenseCheck = false, string assumeRoleTokenId = null);

        /// <summary>
        /// Updates a device script.
        /// </summary>
        /// <param name="referenceId">The script reference id to update.</param>
        /// <param name="content">The new JSON content of the script.</param>
        /// <param name="connectionId">The connection web service to use for the retrieve. If blank, the device or default connection will be used.</param>
        /// <param name="bypassLicenseCheck">Whether to bypass the license check. A device must be managed for one to be returned.</param>
        /// <param name="assumeRoleTokenId">The assume role token to use for requests.</param>
        /// <returns>The http response message.</returns>
        Task<HttpResponseMessage> UpdateDeviceScriptAsync(string referenceId, string content, string connectionId = null, bool bypassLicenseCheck = false, string assumeRoleTokenId = null);

        /// <summary>
        /// Deletes a device script.
        /// </summary>
        /// <param name="referenceId">The script referenceId to delete.</param>
        /// <param name="connectionId">The connection web service to use for the retrieve. If blank, the device or default connection will be used.</param>
        /// <param name="bypassLicenseCheck">Whether to bypass the license check. A device must be managed for one to be returned.</param>
        /// <param name="assumeRoleTokenId">The assume role token to use for requests.</param>
        /// <returns>The http response message.</returns>
        Task<HttpResponseMessage> DeleteDeviceScriptAsync(string referenceId, string connectionId = null, bool bypassLicenseCheck = false, string assumeRoleTokenId = null);

        /// <summary>
        /// Adds a new device script.
        /// </summary>
        /// <param name="newScript">The new script to add.</param>
        /// <param name="replaceExisting">Whether to replace an existing reference id.</param>
        /// <param name="connectionId">The connection web service to use for the retrieve. If blank, the device or default connection will be used.</param>
        /// <param name="bypassLicenseCheck">Whether to bypass the license check. A device must be managed for one to be returned.</param>
        /// <param name="assumeRoleTokenId">The assume role token to use for requests.</param>
        /// <returns>The referenceId of the added script.</returns>
        Task<string> AddNewDeviceScriptAsync(McNewScript newScript, bool replaceExisting = false, string connectionId = null, bool bypassLicenseCheck = false, string assumeRoleTokenId = null);

        /// <summary>
        /// Executes a device action.
        /// </summary>
        /// <param name="deviceId">The device to execute the action on.</param>
        /// <param name="actionContent">The device action content.</param>
        /// <param name="connectionIds">The connection web services to use for the retrieve.</param>
        /// <param name="bypassLicenseCheck">Whether to bypass the license check. A device must be managed for one to be returned.</param>
        /// <param name="assumeRoleTokenId">The assume role token to use for requests.</param>
        /// <returns>The action response.</returns>
        Task<HttpResponseMessage> ExecuteDeviceActionAsync(string deviceId, string actionContent, IEnumerable<string> connectionIds, bool bypassLicenseCheck = false, string assumeRoleTokenId = null);

        /// <summary>
        /// Requests a device to check in.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="overrideCheckinThrottle">Defines whether the device checkin throttle should be ignored and always allow the device to checkin.</param>
        /// <param name="connectionIds">Identifiers of the connections to check.</param>
        /// <param name="identity">The target identity for which to find devices.</param>
        /// <param name="watchForCheckin">Forces a watch for device checkin while execution.</param>
        /// <param name="timoutInMillisecons">The watch for device checkin timeout (in milliseconds).</param>
        /// <param name="bypassLicenseCheck">Whether to bypass the license check. A device must be managed for one to be returned.</param>
        /// <param name="assumeRoleTokenId">The assume role token to use for requests.</param>
        /// <returns>Information about DRATAVO MobiControl errors or NULL, no error.</returns>
        Task<DeviceCheckinResult> CheckInDevice(string deviceId, bool overrideCheckinThrottle, IEnumerable<string> connectionIds, IIdentity identity, bool watchForCheckin, int? timoutInMillisecons, bool bypassLicenseCheck = false, string assumeRoleTokenId = null);

        /// <summary>
        /// Gets the device.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="connectionIds">The connection identifiers to use for the retrieve..</param>
        /// <param name="bypassLicenseCheck">Whether to bypass the license check. A device must be managed for one to be returned.</param>
        /// <param name="assumeRoleTokenId">The assume role token to use for requests.</param>
        /// <returns>The device.</returns>
        Task<DeviceModel> GetDeviceAsync(string deviceId, IEnumerable<string> connectionIds, bool bypassLicenseCheck = false, string assumeRoleTokenId = null);

        /// <summary>
        /// Gets the devices given their MC ids.
        /// </summary>
        /// <param name="mcConnectionId">The connection identifier to use for the retrieve.</param>
        /// <param name="mcDeviceIds">List of device ids.</param>
        /// <param name="connectionIds">The connection identifiers to use for the retrieve.</param>
        /// <param name="bypassLicenseCheck">Whether to bypass the license check. A device must be managed for one to be returned.</param>
        /// <param name="assumeRoleTokenId">The assume role token to use for requests.</param>
        /// <returns>The resultant devices.</returns>
        Task<IEnumerable<DeviceModel>> GetDevicesByMcDeviceIdsAsync(int mcConnectionId, IEnumerable<string> mcDeviceIds, IEnumerable<string> connectionIds, bool bypassLicenseCheck = false, string assumeRoleTokenId = null);

        /// <summary>
        /// Gets the device.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="bypassLicenseCheck">Whether to bypass the license check. A device must be managed for one to be returned.</param>
        /// <param name="assumeRoleTokenId">The assume role token to use for requests.</param>
        /// <returns>The device.</returns>
        Task<DeviceModel> GetDeviceAsync(string deviceId, bool bypassLicenseCheck = false, string assumeRoleTokenId = null);

        /// <summary>
        /// Gets the remote control data.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="assumeRoleTokenId">The assume role token to use for requests.</param>
        /// <returns>The remote control data for the target device.</returns>
        Task<RemoteControlModel> GetRemoteControlDataAsync(string deviceId, string assumeRoleTokenId = null);

        /// <summary>
        /// Gets the remote control data for the specified device.
        /// </summary>
        /// <param name="mcDeviceId">The device MC identifier.</param>
        /// <param name="mcConnectionId">The MC connection identifier.</param>
        /// <param name="connectionIds">The connection identifiers.</param>
        /// <param name="requestHost">The HTTP request host.</param>
        /// <param name="requestPort">The HTTP request port.</param>
        /// <param name="assumeRoleTokenId">The assume role token to use for requests.</param>
        /// <returns>The remote control data for the target device.</returns>
        Task<RemoteControlModel> GetRemoteControlDataAsync(string mcDeviceId, int? mcConnectionId, IEnumerable<string> connectionIds, string requestHost = null, int? requestPort = null, string assumeRoleTokenId = null);

        /// <summary>
        /// Checks the specific Remote Control device connection and returns the remote control permissions for that device.
        /// <para>If the device connection is not established or have no remote control permissions, an exception will be generated.</para>
        /// </summary>
        /// <param name="sessionId">The Remote Control session id.</param>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="connectionIds">The web connection identifiers to use for the retrieve.</param>
        /// <param name="assumeRoleTokenId">The assume role token to use for requests.</param>
        /// <returns>The remote control permissions.</returns>
        Task<long> GetRemoteControlPermissionsAsync(string sessionId, string deviceId, IEnumerable<string> connectionIds, string assumeRoleTokenId = null);

        /// <summary>
        /// Gets the compatibility report asynchronous.
        /// </summary>
        /// <param name="deviceIds">The device ids.</param>
        /// <param name="desiredAction">The desired action.</param>
        /// <param name="assumeRoleTokenId">The assume role token to use for requests.</param>
        /// <returns>The compatibility report.</returns>
        Task<McDeviceActionCompatibilityReport> GetCompatibilityAsync(IEnumerable<string> deviceIds, string desiredAction, string assumeRoleTokenId = null);

        /// <summary>
        /// Gets the compatibility report asynchronous.
        /// </summary>
        /// <param name="deviceIds">The device ids.</param>
        /// <param name="desiredAction">The desired action.</param>
        /// <param name="connectionIds">The connection ids to use.</param>
        /// <param name="assumeRoleTokenId">The assume role token to use for requests.</param>
        /// <returns>The compatibility report.</returns>
        Task<McDeviceActionCompatibilityReport> GetCompatibilityAsync(IEnumerable<string> deviceIds, string desiredAction, IEnumerable<string> connectionIds, string assumeRoleTokenId = null);

        /// <summary>
        /// Gets the compatibility with context.
        /// </summary>
        /// <param name="actionContextInfo">Contextual information specific to the types used in the underlying API.</param>
        /// <param name="connectionIds">The Mc connection identifiers.</param>
        /// <param name="assumeRoleTokenId">The assume role token to use for requests.</param>
        /// <returns>The compatibility report.</returns>
        Task<McDeviceActionCompatibilityReport> GetCompatibilityWithContextAsync(DeviceKindActionContextInfo actionContextInfo, IEnumerable<string> connectionIds, string assumeRoleTokenId = null);

        /// <summary>
        /// Gets the devices basic information.
        /// </summary>
        /// <param name="deviceIds">List of device ids.</param>
        /// <returns>The list of device basic information.</returns>
        Task<IEnumerable<DeviceModel>> GetDevicesInfo(IEnumerable<string> deviceIds);

        /// <summary>
        /// Gets the devices basic information.
        /// </summary>
        /// <param name="deviceIds">List of device ids.</param>
        /// <param name="connectionIds">List of connection ids.</param>
        /// <returns>The list of device basic information.</returns>
        Task<IEnumerable<DeviceModel>> GetDevicesInfoAsync(IEnumerable<string> deviceIds, IEnumerable<string> connectionIds);

        /// <summary>
        /// Gets devices groups according to parent path or reference id.
        /// </summary>
        /// <param name="parentPath">Cloud parent path.</param>
        /// <param name="referenceId">Cloud reference id.</param>
        /// <param name="mcConnectionId">Connection id.</param>
        /// <param name="connectionIds">Associated connection Ids.</param>
        /// <param name="assumeRoleTokenId">The assume role token to use for requests.</param>
        /// <returns>Cloud device groups.</returns>
        Task<IEnumerable<DeviceGroupModel>> GetDeviceGroupsAsync(string parentPath, string referenceId, int? mcConnectionId, IEnumerable<string> connectionIds, string assumeRoleTokenId = null);
    }
}
