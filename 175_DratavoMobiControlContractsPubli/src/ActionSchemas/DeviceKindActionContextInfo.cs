using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Dratavo.MobiControl.Contracts.PublicApi.DeviceActions;
using Dratavo.MobiControl.Enums.DeviceActions;

namespace Dratavo.MobiControl.Contracts.PublicApi.ActionSchemas
{
    public class DeviceKindActionContextInfo
    {
        /// <summary>
        /// An action to be executed.
        /// </summary>
        [Required]
        public DeviceAction DesiredAction { get; set; }

        /// <summary>
        /// Identities of the devices on which the action should be executed.
        /// </summary>
        [Required]
        public IEnumerable<string> DeviceIds { get; set; }

        /// <summary>
        /// An action-specific structure describing the action state. 
        /// It is used to pass action-specific parameters during execution.
        /// </summary>
        [Required]
        public ActionBase ActionState { get; set; }
    }
}
