/*
 * Request pairing one action with the device identifiers it targets; data-annotation validation
 * rejects a null DeviceIds.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Dratavo.MobiControl.Enums.DeviceActions;

namespace Dratavo.MobiControl.Contracts.PublicApi.ActionSchemas
{
    public class DeviceKindActionInfo
    {
        [Required]
        public DeviceAction DesiredAction { get; set; }

        [Required]
        public IEnumerable<string> DeviceIds { get; set; }
    }
}
