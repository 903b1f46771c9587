using System;
using System.Collections.Generic;
using System.Net.Http;

using Dratavo.Api.Metadata;
using Dratavo.MobiControl.Contracts.PublicApi.ActionSchemas;
using Dratavo.MobiControl.Contracts.PublicApi.Aggregations;
using Dratavo.MobiControl.Contracts.PublicApi.AppleSoftwareUpdates;
using Dratavo.MobiControl.Contracts.PublicApi.CollectedData;
using Dratavo.MobiControl.Contracts.PublicApi.Certificate;
using Dratavo.MobiControl.Contracts.PublicApi.CsvProcessing;
using Dratavo.MobiControl.Contracts.PublicApi.DataRetrieval;
using Dratavo.MobiControl.Contracts.PublicApi.Device;
using Dratavo.MobiControl.Contracts.PublicApi.DeviceActions;
using Dratavo.MobiControl.Contracts.PublicApi.HealthAttestation;
using Dratavo.MobiControl.Contracts.PublicApi.InstalledApplications;
using Dratavo.MobiControl.Contracts.PublicApi.Notes;
using Dratavo.MobiControl.Contracts.PublicApi.Package;
using Dratavo.MobiControl.Contracts.PublicApi.ProvisioningProfiles;

namespace Dratavo.MobiControl.Contracts.PublicApi.Controllers
{
    /// <summary>
    /// Represents the controller that handles all API calls related to the Devices module.
    /// </summary>
    [RoutePrefix("devices")]
    [Authorize]
    public interface IDevicesController
    {
        /// <summary>
        /// Retrieves a specific device.
        /// </summary>
        /// <param name="deviceId">Id of device.</param>
        [HttpGet]
        [Route("{deviceId}")]
        DeviceBase GetDevice(string deviceId);

        /// <summary>
        /// Retrieves a collection of devices.
        /// </summary>
        /// <param name="path">Device group path.</param>
        /// <param name="filter">Filter string to be applied.</param>
        /// <param name="userFilter">User filter, using LDAP.</param>
        /// <param name="ids">Device IDs separated by ','.</param>
        /// <param name="dataRetrievalOptions">Options to retrieve more detail about the devices in the response</param>
        [HttpGet]
        [Route("")]
        IEnumerable<DeviceBase> GetDevices(string path = null, string filter = null, string userFilter = null, string ids = null, DataRetrievalOptions dataRetrievalOptions = null);

        /// <summary>
        /// Parses and processes aggregation requests.
        /// </summary>
        /// <remarks>
        /// The aggregation service operates on a live data set.
        /// Repeated calls to the service with the same request parameters may yield a different result.
        /// </remarks>
        /// <param name="aggregationRequests">
        /// Collection of AggregationRequests.
        /// AggregationRequest consists of a property being queried for and the kind of aggregating operation being performed.
        /// </param>
        /// <param name="groupPath">Group path for filtering aggregation result.</param>
        /// <param name="filter">Device filter for filtering aggregation result.</param>
        /// <param name="includeSubgroups">Include all devices inside a group (including subgroups).</param>
        [HttpPost]
        [Route("summary")]
        IEnumerable<AggregationResult> GetSummary([FromBody] IEnumerable<AggregationRequest> aggregationRequests, [FromUri] string groupPath = "", [FromUri] string filter = "", [FromUri] bool? includeSubgroups = false);

        /// <summary>
        /// Retrieves the device by search.
        /// </summary>
        /// <param name="groupPath">Device group path.</param>
        /// <param name="filter">Device filter for filtering result.</param>
        /// <param name="includeSubgroups">Include all devices inside a group (including subgroups).</param>
        /// <param name="dataRetrievalOptions">Options to retrieve more detail about the devices in the response</param>
        [HttpGet]
        [Route("search")]
        IEnumerable<DeviceBase> SearchDevices([FromUri] string groupPath = "", [FromUri] string filter = "", [FromUri] bool? includeSubgroups = false, DataRetrievalOptions dataRetrievalOptions = null);

        /// <summary>
        /// Gets the collected data for a specified device in a specified time range.
        /// </summary>
        /// <param name="deviceId">Device Id.</param>
        /// <param name="startDate">Start date.</param>
        /// <param name="endDate">End date.</param>
        /// <param name="builtInDataType">Data type that is built into MobiControl.</param>
        /// <param name="customDataType">Data type that is NOT built into the product, which names on the remote system is specified.</param>
        /// <param name="dataRetrievalOptions">Options related to data retrieval, like format and paging.</param>
        /// <remarks>
        /// Either BuiltInDataType or CustomDataType should be specified.
        /// CustomDataType should be used only when asking for a custom collected data which is not named on the server side and OEM's API.
        /// BuiltInDataType takes precedence over CustomDataType.
        /// </remarks>
        [HttpGet]
        [Route("{deviceId}/collectedData")]
        IEnumerable<CollectedDataItem> GetCollectedData([FromUri] string deviceId, [FromUri] DateTime startDate, [FromUri] DateTime endDate, [FromUri] DeviceCollectedDataType? builtInDataType = null,
            [FromUri] string customDataType = null, DataRetrievalOptions dataRetrievalOptions = null);

        /// <summary>
        /// Returns a collection of collected data from all devices.
        /// </summary>
        /// <param name="startDate">Start date.</param>
        /// <param name="endDate">End date.</param>
        /// <param name="builtInDataType">Built in data type.</param>
        /// <param name="customDataType">Custom data type.</param>
        /// <param name="path">The device group path.</param>
        /// <param name="skip">The number of devices to skip.</param>
        /// <param name="take">The number of devices to get.</param>
        [HttpGet]
        [Route("collectedData")]
        IEnumerable<CollectedDataItem> GetCollectedDatas(DateTime startDate, DateTime endDate, DeviceCollectedDataType? builtInDataType = null,
            string customDataType = null, string path = null, int skip = 0, int take = 50);

        /// <summary>
        /// Gets the installed applications on a device.
        /// </summary>
        /// <param name="deviceId">Device Id.</param>
        [HttpGet]
        [Route("{deviceId}/installedApplications")]
        IEnumerable<InstalledApplication> GetInstalledApplications(string deviceId);

        /// <summary>
        /// Returns provisioning profiles assigned to a device.
        /// </summary>
        /// <param name="deviceId">Device ID</param>
        [HttpGet]
        [Route("{deviceId}/provisioningProfiles")]
        IEnumerable<ProvisioningProfile> GetProvisioningProfiles(string deviceId);

        /// <summary>
        /// Executes an action on an installed application.
        /// </summary>
        /// <param name="deviceId">Device Id.</param>
        /// <param name="applicationId">Application Id.</param>
        /// <param name="installedApplicationAction">The installed application action to be executed.</param>
        [HttpPost]
        [Route("{deviceId}/installedApplications/{applicationId}/actions")]
        void ExecuteInstalledApplicationAction([FromUri] string deviceId, [FromUri] string applicationId, [FromBody] InstalledApplicationAction installedApplicationAction);

        /// <summary>
        /// Returns all device action compatibility infromation for all kinds of devices and actions.
        /// </summary>
        /// <param name="actionInfo">could be an action of id of action script.</param>
        [HttpPost]
        [Route("compatibility")]
        DeviceActionCompatibilityReport CheckDeviceActionCompatibility([FromBody] DeviceKindActionInfo actionInfo);

        /// <summary>
        ///  Returns all device action compatibility infromation for all kinds of devices and actions including context.
        /// </summary>
        /// <param name="actionInfo">could be an action of id of action script.</param>
        [HttpPost]
        [Route("compatibility/actionContext")]
        DeviceActionCompatibilityReport CheckDeviceActionCompatibilityWithContext([FromBody] DeviceKindActionContextInfo actionInfo);

        /// <summary>
        /// Triggers the action specified on the device under the defined device Id.
        /// </summary>
        /// <param name="deviceId">The device id related to the action triggering.</param>
        /// <param name="actionInfo">Action to be triggered.</param>
        [HttpPost]
        [Route("{deviceId}/actions")]
        void ExecuteAction(string deviceId, [FromBody] ActionBase actionInfo);

        /// <summary>
        /// Triggers a set of actions specified on the defined device.
        /// </summary>
        /// <param name="bulkActionInfo">Action to be triggered.</param>
        [HttpPost]
        [Route("actions")]
        void ExecuteBulkAction([FromBody] BulkDeviceAction bulkActionInfo);

        /// <summary>
        /// Moves a device under another device group/folder.
        /// </summary>
        /// <param name="deviceId">Device ID</param>
        /// <param name="newPath">Device group path of the new parent</param>
        [HttpPut]
        [Route("{deviceId}/parentPath")]
        DeviceBase MoveDevice(string deviceId, [FromBody] string newPath);

        /// <summary>
        /// Sets a new password (passcode) on the device.
        /// </summary>
        /// <param name="deviceId">The device Id</param>
        /// <param name="passcode">New device password</param>
        [HttpPut]
        [Route("{deviceId}/passcode")]
        void SetPasscode(string deviceId, [FromBody] string passcode);

        /// <summary>
        /// Assigns custom attribute values for devices specified in a CSV file.
        /// The CSV file is retrieved from an http form upload request.
        /// Returns CSV operation status.
        /// </summary>
        /// <remarks>
        /// The get status request can be used after this operation is triggered to retrieve the status of the operation.
        /// Only one operation can be executed per the request.
        /// </remarks>
        [HttpPost]
        [Route("customAttributes/upload")]
        CsvProcessingOperationStatus AssignCustomAttributesFromFile();

        /// <summary>
        /// Updates a custom attribute definition.
        /// </summary>
        /// <param name="deviceId">Device Id whose custom attribute should be updated.</param>
        /// <param name="customAttributeId">Id of the custom attribute.</param>
        /// <param name="customAttributeValue">New custom attribute value.</param>
        [HttpPut]
        [Route("{deviceId}/customAttributes/{customAttributeId}")]
        void SetCustomAttribute(string deviceId, string customAttributeId, [FromBody] string customAttributeValue);

        /// <summary>
        /// Deletes a custom attribute value.
        /// </summary>
        /// <param name="deviceId">Device Id whose custom attribute should be updated.</param>
        /// <param name="customAttributeId">Id of the custom attribute.</param>
        [HttpDelete]
        [Route("{deviceId}/customAttributes/{customAttributeId}")]
        void DeleteCustomAttribute(string deviceId, string customAttributeId);

        /// <summary>
        /// Update multiple custom attributes at once.
        /// </summary>
        /// <param name="deviceId">Device id.</param>
        /// <param name="values">
        /// A collection of CustomAttributesParameter objects.
        /// Each object contains the custom attribute Id and new value.
        /// </param>
        [HttpPut]
        [Route("{deviceId}/customAttributes")]
        HttpResponseMessage UpdateCustomAttributes(string deviceId, [FromBody] CustomAttributeParameters values);

        /// <summary>
        /// Returns the custom attribute values and definitions for a device.
        /// </summary>
        /// <param name="deviceId">Device id for the custom attributes which should be retrieved.</param>
        [HttpGet]
        [Route("{deviceId}/customAttributes")]
        IEnumerable<CustomAttributeInfo> GetDeviceCustomAttributes(string deviceId);

        /// <summary>
        /// Deletes a device from the MobiControl database.
        /// Note - only a device that has been checked out can be deleted, otherwise returns a Bad request.
        /// </summary>
        [HttpDelete]
        [Route("{deviceId}")]
        void DeleteDevice(string deviceId);

        #region Connected Devices

        /// <summary>
        /// Gets the collection of profiles applied on a connected device.
        /// </summary>
        /// <param name="deviceId">Device unique id.</param>
        [HttpGet]
        [Route("{deviceId}/profiles")]
        IEnumerable<DeviceProfile> ViewDeviceProfiles(string deviceId);

        /// <summary>
        /// Gets the installation order of all packages in a device.
        /// </summary>
        /// <param name="deviceId">Device unique id.</param>
        [HttpGet]
        [Route("{deviceId}/PackageInstallationInfo")]
        DevicePackageAndContainingProfile[] GetPackageInstallationOrder(string deviceId);

        /// <summary>
        /// Gets the collection of rules applied on a connected device.
        /// </summary>
        [HttpGet]
        [Route("{deviceId}/rules")]
        IEnumerable<DeviceRule> ViewDeviceRules(string deviceId);

        /// <summary>
        /// Executes an action on a device profile.
        /// </summary>
        /// <param name="deviceId">Device unique id.</param>
        /// <param name="profileId">Profile Id.</param>
        /// <param name="action">The action to be executed on the profile.</param>
        [HttpPost]
        [Route("{deviceId}/profiles/{profileId}/actions")]
        void ExecuteDeviceProfileAction(string deviceId, string profileId, [FromBody] DeviceProfileAction action);

        /// <summary>
        /// Executes an action on a profile package.
        /// </summary>
        /// <param name="deviceId">Device unique Id.</param>
        /// <param name="profileId">Profile Id.</param>
        /// <param name="packageId">The package Id.</param>
        /// <param name="version">The version of the package assigned to the device profile.</param>
        /// <param name="action">The action to be executed on the package.</param>
        [HttpPost]
        [Route("{deviceId}/profiles/{profileId}/packages/{packageId}/{version}/actions")]
        void ExecuteDevicePackageAction(string deviceId, string profileId, string packageId, string version, [FromBody] DevicePackageAction action);

        /// <summary>
        /// Gets the support contact information set for a device.
        /// </summary>
        /// <param name="deviceId">Device unique id</param>
        [HttpGet]
        [Route("{deviceId}/support")]
        SupportContactInformation GetDeviceSupportContactInfo(string deviceId);

        #endregion

        #region Certificate

        /// <summary>
        /// Gets the certificates assigned to the device.
        /// </summary>
        /// <param name="deviceId">Device Id.</param>
        [HttpGet]
        [Route("{deviceId}/certificates")]
        IEnumerable<DeviceCertificate> GetDeviceCertificates(string deviceId);

        /// <summary>
        /// Executes an action on a certificate.
        /// </summary>
        /// <param name="deviceId">The device id.</param>
        /// <param name="referenceId">The reference id of the certificate</param>
        /// <param name="action">The action to be executed on the certificate.</param>
        [HttpPost]
        [Route("{deviceId}/certificates/{referenceId}/actions")]
        void ExecuteDeviceCertificateAction(string deviceId, string referenceId, [FromBody] DeviceCertificateAction action);

        #endregion

        #region Fort Knox

        /// <summary>
        /// Gets the quarantine items of a device.
        /// </summary>
        /// <param name="deviceId">Device ID.</param>
        [HttpGet]
        [Route("{deviceId}/quarantine")]
        IEnumerable<QuarantineItem> GetDeviceQuarantineItems(string deviceId);

        #endregion

        #region DeviceUser

        /// <summary>
        /// Sets a user for a device, using the information supplied in the device user.
        /// </summary>
        /// <param name="deviceId">Device ID</param>
        /// <param name="connectionName">Authentication provider (i.e. connection) name.</param>
        /// <param name="user">DeviceUser</param>
        [HttpPost]
        [Route("{deviceId}/user")]
        void SetDeviceUser(string deviceId, [FromUri] string connectionName, [FromBody] DeviceUser user);

        /// <summary>
        /// Sets devices' users, specified in a CSV file (which is retrieved from an http form upload request).
        /// Returns CSV operation status.
        /// </summary>
        /// <remarks>
        /// The get status request can be used after this operation is triggered to retrieve the status of the operation.
        /// Only one operation can be executed per the request.
        /// </remarks>
        [HttpPost]
        [Route("deviceUsers")]
        CsvProcessingOperationStatus SetDeviceUsersFromFile();

        #endregion

        #region DeviceAdvancedConfiguration

        /// <summary>
        /// Gets a list of advanced configurations that have been applied to the device.
        /// </summary>
        /// <param name="deviceId">Device ID</param>
        [HttpGet]
        [Route("{deviceId}/advancedConfigurations")]
        IEnumerable<DeviceAdvancedConfiguration> GetDeviceAdvancedConfigurations(string deviceId);

        #endregion

        #region Android Health Attestation

        /// <summary>
        /// Gets the Android Health Attestation compliance report.
        /// </summary>
        /// <param name="deviceId">Device Id.</param>
        [HttpGet]
        [Route("{deviceId}/healthAttestation")]
        DeviceHealthAttestationComplianceReport GetHealthAttestationComplianceReport(string deviceId);

        /// <summary>
        /// Gets the TPM versions of the device.
        /// </summary>
        /// <param name="deviceId">Device Id.</param>
        [HttpGet]
        [Route("{deviceId}/tpmVersions")]
        TpmVersion GetTpmVersions(string deviceId);

        #endregion

        #region Apple DEP Token

        /// <summary>
        /// Gets Dep Token Information by device ID.
        /// </summary>
        /// <param name="deviceId">A device ID that is to be assigned a token.</param>
        [HttpGet]
        [Route("{deviceId}/appleDepInfo")]
        DeviceAppleDepInfo GetDepTokenInfoByDevice([FromUri] string deviceId);

        #endregion

        #region Apple Vpp Account

        /// <summary>
        /// Gets the VPP account info of a device.
        /// </summary>
        /// <param name="deviceId">Device Id.</param>
        [HttpGet]
        [Route("{deviceId}/appleVppInfo")]
        DeviceAppleVppInfo GetDeviceAppleVppInformation(string deviceId);

        #endregion

        #region Content Library

        /// <summary>
        /// Gets the collection of file names that have been downloaded to a device.
        /// </summary>
        /// <param name="deviceId">Device Id.</param>
        [HttpGet]
        [Route("{deviceId}/contentFiles")]
        IEnumerable<ContentFile> GetDeviceContentFiles(string deviceId);

        #endregion

        #region Shared Devices

        /// <summary>
        /// Logs the user off the device with the specified unlock code and, for (multi-user devices this allows to specify username of the account that is to be logged off.
        /// </summary>
        /// <param name="deviceId">Device id the unlock code is being generated for.</param>
        /// <param name="requestCode">Request code provided by the user.</param>
        [HttpPost]
        [Route("{deviceId}/actions/generateUnlockCode")]
        GenerateUnlockCode GenerateUnlockCode(string deviceId, [FromBody] string requestCode);

        #endregion

        #region Set Device Wallpaper

        /// <summary>
        /// Sets Custom Wallpaper to the device.
        /// </summary>
        /// <param name="deviceId">DeviceId.</param>
        [HttpPost]
        [Route("{deviceId}/actions/setwallpaper")]
        void SetDeviceWallpaper(string deviceId);

        /// <summary>
        /// Sets Custom Wallpaper to the multiple devices.
        /// </summary>
        [HttpPost]
        [Route("actions/setwallpaper")]
        void SetBulkDeviceWallpaper();

        #endregion        
       
        #region Mobile Security: Action Script

        /// <summary>
        /// Returns all the actions scripts included in the system.
        /// </summary>
        [HttpGet]
        [Route("actionScripts")]
        IEnumerable<DeviceActionScript> GetActionScripts();

        /// <summary>
        /// Returns details of an Action Script.
        /// </summary>
        /// <param name="id">ID of the management script who's content is being requested.</param>
        [HttpGet]
        [Route("actionScripts/{id}")]
        DeviceActionScript GetActionScript(int id);

        /// <summary>
        /// Updates an existing action script.
        /// </summary>
        /// <param name="id">ID of the action script to be updated</param>
        /// <param name="content">Content of the update script.</param>
        [HttpPut]
        [Route("actionScripts/{id}")]
        void UpdateActionScript(int id, [FromBody]string content);

        /// <summary>
        /// Deletes the existing action script.
        /// </summary>
        /// <param name="id">ID of the action script to be deleted.</param>
        [HttpDelete]
        [Route("actionScripts/{id}")]
        void DeleteActionScript(int id);

        /// <summary>
        /// Adds a new action script to the MobiControl server.
        /// </summary>
        /// <param name="newScript">New action script to be added.</param>
        /// <param name="replaceExisting">
        /// Whether an action script with the same name and category should be replaced.
        /// If the script doesn't exist and this is true, the script will be added.
        /// If this is false and the script exists, an exception will be thrown.
        /// </param>
        /// <returns>Id of the added script.</returns>
        [HttpPost]
        [Route("actionScripts")]
        int AddNewActionScript([FromBody] DeviceActionScript newScript, [FromUri] bool replaceExisting = false);

        #endregion

        #region Uploading and downloading encypted files

        /// <summary>
        /// Encrypt a file on the device (if call file upload encryption is enabled).
        /// </summary>
        /// <param name="deviceId">Device ID</param>
        [HttpPost]
        [Route("{deviceId}/actions/uploadencryptedfile")]
        EncryptedFile UploadEncyptedFile(string deviceId);

        /// <summary>
        /// Download a zip file with the decrypted file (if call file download encryption is enabled).
        /// The HTTP response content Type is set to application/zip.
        /// </summary>
        /// <param name="deviceId">Device ID</param>
        /// <param name="referenceId">Refererence Id of the encrypted file.</param>
        [HttpGet]
        [Route("{deviceId}/actions/downloaddecryptedfile")]
        HttpResponseMessage DownloadDecryptedFile(string deviceId, [FromUri] string referenceId);

        #endregion

        #region iOS Software updates

        /// <summary>
        /// Gets the available software updates avilable to download on an iOS device.
        /// </summary>
        /// <param name="deviceId">Device ID</param>
        [HttpGet]
        [Route("{deviceId}/applesoftwareupdates")]
        SoftwareUpdates GetAvailableSoftwareUpdates(string deviceId);

        #endregion

        #region Device Notes

        /// <summary>
        /// Gets the collection of notes for a device.
        /// </summary>
        /// <param name="deviceId">Device Id unique identifier of the device.</param>
        [HttpGet]
        [Route("{deviceId}/notes")]
        IEnumerable<Note> GetNotes([FromUri] string deviceId = null);

        /// <summary>
        /// Adds a note to a device.
        /// </summary>
        /// <param name="deviceId">Device Id.</param>
        /// <param name="note">The note to be added.</param>
        [HttpPost]
        [Route("{deviceId}/notes")]
        Note AddNote([FromUri] string deviceId, [FromBody] Note note);

        /// <summary>
        /// Updates a note for a device.
        /// </summary>
        /// <param name="deviceId">Device Id.</param>
        /// <param name="referenceId">Reference Id of the device note.</param>
        /// <param name="note">The note to be updated.</param>
        [HttpPut]
        [Route("{deviceId}/notes/{referenceId}")]
        Note UpdateNote([FromUri] string deviceId, [FromUri] string referenceId, [FromBody] Note note);

        /// <summary>
        /// Deletes a note from a device.
        /// </summary>
        /// <param name="deviceId">Device Id.</param>
        /// <param name="referenceId">Reference Id of the device note.</param>
        [HttpDelete]
        [Route("{deviceId}/notes/{referenceId}")]
        void DeleteNote([FromUri] string deviceId, [FromUri] string referenceId);

        #endregion
    }
}
