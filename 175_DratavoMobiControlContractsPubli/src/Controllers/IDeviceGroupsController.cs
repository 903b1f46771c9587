using System.Collections.Generic;

using Dratavo.Api.Metadata;
using Dratavo.MobiControl.Contracts.PublicApi.DeviceActions;
using Dratavo.MobiControl.Contracts.PublicApi.DeviceGroupSettings;
using Dratavo.MobiControl.Contracts.PublicApi.Notes;

namespace Dratavo.MobiControl.Contracts.PublicApi.Controllers
{
    /// <summary>
    /// Represents the controller that handles all API calls related to the Device Groups module.
    /// </summary>
    [RoutePrefix("devicegroups")]
    [Authorize]
    public interface IDeviceGroupsController
    {
        /// <summary>
        /// Retrieves the sub-groups directly under a group specified by a path.
        /// </summary>
        /// <param name="parentPath">Path of parent. When null, searches in Company Devices (root).</param>
        [HttpGet]
        [Route("")]
        IEnumerable<DeviceGroup> GetDeviceGroups([FromUri] string parentPath = null);

        /// <summary>
        /// Returns the information of a device group specified by a path.
        /// </summary>
        [HttpGet]
        [Route("{path}")]
        DeviceGroup GetDeviceGroup(string path);

        /// <summary>
        /// Adds a new sub-group under a group specified by a path.
        /// </summary>
        /// <param name="deviceGroup">Device group information, like name and the parent path.</param>
        [HttpPost]
        [Route("")]
        DeviceGroup AddGroup([FromBody] DeviceGroup deviceGroup);

        /// <summary>
        /// Renames the last part of a group path.
        /// </summary>
        /// <param name="path">Device group path.</param>
        /// <param name="newName">New device group name.</param>
        [HttpPut]
        [Route("{path}/name")]
        DeviceGroup RenameGroup([FromUri] string path, [FromBody] string newName);

        /// <summary>
        /// Updates the filter string of a virtual group.
        /// </summary>
        /// <param name="path">Virtual group path.</param>
        /// <param name="newFilter">New filter parameters.</param>
        [HttpPut]
        [Route("{path}/filter")]
        DeviceGroup UpdateVirtualGroupFilter([FromUri] string path, [FromBody] VirtualDeviceGroupFilter newFilter);

        /// <summary>
        /// Moves a group to another group, both specified in path formats.
        /// </summary>
        /// <param name="path">Device group path to be moved.</param>
        /// <param name="newParentPath">Parent group path for the device group.</param>
        [HttpPut]
        [Route("{path}/path")]
        DeviceGroup MoveGroup(string path, [FromBody] string newParentPath);

        /// <summary>
        /// Updates the icon of a device group/filter.
        /// </summary>
        /// <param name="path">Group path.</param>
        /// <param name="newIcon">The new device group icon.</param>
        [HttpPut]
        [Route("{path}/icon")]
        DeviceGroup UpdateDeviceGroupIcon(string path, [FromBody] DeviceGroupIcon newIcon);

        /// <summary>
        /// Deletes a group under a parent group.
        /// </summary>
        /// <param name="path">Device group path to be deleted.</param>
        [HttpDelete]
        [Route("{path}")]
        void DeleteGroup(string path);

        /// <summary>
        /// Updates the value of a custom attribute for a specific device group.
        /// </summary>
        /// <param name="path">Device group path.</param>
        /// <param name="customAttributeId">Id of the custom attribute.</param>
        /// <param name="customAttributeValue">New custom attribute value.</param>
        [HttpPut]
        [Route("{path}/customAttributes/{customAttributeId}")]
        void UpdateDeviceGroupCustomAttribute(string path, string customAttributeId, [FromBody] string customAttributeValue);

        /// <summary>
        /// Gets the custom attributes assigned to a device group.
        /// </summary>
        /// <param name="path">Device group path.</param>
        [HttpGet]
        [Route("{path}/customAttributes")]
        IEnumerable<CustomAttributeInfo> GetDeviceGroupCustomAttributes(string path);

        /// <summary>
        /// Deletes the value of a custom attribute for a specific device group, therefore assigning an empty value to the custom attribute for the device or group.
        /// </summary>
        /// <param name="path">Device group path.</param>
        /// <param name="customAttributeId">Id of the custom attribute.</param>
        [HttpDelete]
        [Route("{path}/customAttributes/{customAttributeId}")]
        void DeleteDeviceGroupCustomAttribute(string path, string customAttributeId);

        /// <summary>
        /// Update multiple custom attributes at once for a device group.
        /// </summary>
        /// <param name="path">Device group path.</param>
        /// <param name="values">
        /// A collection of CustomAttributesParameter objects.
        /// Each object contains the custom attribute Id and new value.
        /// </param>
        [HttpPut]
        [Route("{path}/customAttributes")]
        void UpdateDeviceGroupsCustomAttributes(string path, [FromBody] CustomAttributeParameters values);

        /// <summary>
        /// Adds one or more devices to a specific device group
        /// </summary>
        /// <param name="path">Device group path</param>
        /// <param name="deviceIds">Device Ids to be added to the group</param>
        /// <param name="clearConfigurations">Whether to clear all configuration assigned to the devices before adding them to the group.</param>
        [HttpPost]
        [Route("{path}/members")]
        void AddDeviceGroupMembers(string path, [FromBody] string[] deviceIds, [FromUri] bool clearConfigurations = false);

        /// <summary>
        /// Removes one or more devices from a specific device group
        /// </summary>
        /// <param name="path">Device group path</param>
        /// <param name="deviceIds">Device Ids to be removed from the group</param>
        [HttpPost]
        [Route("{path}/members/remove")]
        void RemoveDeviceGroupMembers(string path, [FromBody] string[] deviceIds);

        /// <summary>
        /// Triggers the action specified on the device group under the defined path.
        /// </summary>
        /// <param name="path">Path to the target device group.</param>
        /// <param name="actionInfo">The action to be triggered.</param>
        [HttpPost]
        [Route("{path}/members/actions")]
        void SendActionToGroupMembers(string path, [FromBody] DeviceActions.ActionBase actionInfo);

        /// <summary>
        /// Retrieves the group's configurations and properties.
        /// </summary>
        /// <param name="path">Device group path</param>
        [HttpGet]
        [Route("{path}/advancedSettings")]
        DeviceGroupAdvancedSettingsStatus GetGroupAdvancedSettings(string path);

        /// <summary>
        /// Clears all advanced configurations on the device group.
        /// </summary>
        /// <param name="path">Path of the device group.</param>
        [HttpDelete]
        [Route("{path}/advancedSettings")]
        void ClearGroupAdvancedConfigurations(string path);


        #region Group Notes

        /// <summary>
        /// Gets the notes of the specified group.
        /// </summary>
        /// <param name="path">Path of the group.</param>
        [HttpGet]
        [Route("{path}/notes")]
        IEnumerable<Note> GetNotes([FromUri] string path = null);

        /// <summary>
        /// Gets the notes of members of a group.
        /// </summary>
        /// <param name="path">Path of the group.</param>
        [HttpGet]
        [Route("{path}/members/notes")]
        IEnumerable<MemberNote> GetMemberNotes([FromUri] string path = null);

        /// <summary>
        /// Adds a note to a group.
        /// </summary>
        /// <param name="path">Path of the group.</param>
        /// <param name="note">The note to be added.</param>
        [HttpPost]
        [Route("{path}/notes")]
        Note AddNote([FromUri] string path, [FromBody] Note note);

        /// <summary>
        /// Updates a note of a group.
        /// </summary>
        /// <param name="path">Path of the group.</param>
        /// <param name="referenceId">Reference Id of the group note.</param>
        /// <param name="note">The note to be updated.</param>
        [HttpPut]
        [Route("{path}/notes/{referenceId}")]
        Note UpdateNote([FromUri] string path, [FromUri] string referenceId, [FromBody] Note note);

        /// <summary>
        /// Deletes a note from a group.
        /// </summary>
        /// <param name="path">Path of the group.</param>
        /// <param name="referenceId">Reference Id of the group note.</param>
        [HttpDelete]
        [Route("{path}/notes/{referenceId}")]
        void DeleteNote([FromUri] string path, [FromUri] string referenceId);

        #endregion

    }
}
