/*
 * Besides its fixed DeviceAction, this action carries an update type and a product version.
 * Json.NET uses the attributed two-argument constructor, which first chains to the parameterless
 * one to set Action.
 */
using Dratavo.MobiControl.Enums.DeviceActions;
using Newtonsoft.Json;
using System;

namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    /// <summary>
    /// Represents the schedule software install on the device action
    /// </summary>
    public class AppleSoftwareUpdateScheduleAction : ActionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AppleSoftwareUpdateScheduleAction"/> class.
        /// </summary>
        public AppleSoftwareUpdateScheduleAction()
        {
            Action = DeviceAction.AppleSoftwareUpdateSchedule;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AppleSoftwareUpdateScheduleAction"/> class.
        /// </summary>
        /// <param name="updateType">Update type requested toadd to action object (OS / Data)</param>
        /// <param name="version">Product version being installed</param>
        [JsonConstructor]
        public AppleSoftwareUpdateScheduleAction(string updateType, string version) :
            this()
        {
            // IsEnumDefined with a string matches member names exactly and case-sensitively, so a
            // numeric string or different casing is rejected. A null updateType throws
            // ArgumentNullException here instead.
            if(typeof(IosUpdateType).IsEnumDefined(updateType))
            {
                UpdateType = (IosUpdateType)Enum.Parse(typeof(IosUpdateType), updateType);
                ProductVersion = version;
            }
            else
            {
                // Any unmatched string aborts construction with ContractValidationException, and
                // ProductVersion is never assigned.
                throw new ContractValidationException();
            }
        }

        /// <summary>
        /// Represents update type of the requested software
        /// </summary>
        public IosUpdateType UpdateType { get; set; }

        /// <summary>
        /// Represents product version of the requested software
        /// </summary>
        public string ProductVersion { get; set; }
    }
}
