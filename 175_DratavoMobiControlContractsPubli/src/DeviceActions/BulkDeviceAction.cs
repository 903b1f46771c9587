using System.ComponentModel.DataAnnotations;

namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    /// <summary>
    /// Represents bulk action for devices that are specified
    /// </summary>
    public class BulkDeviceAction
    {
        /// <summary>
        /// Represents an array of device Ids
        /// </summary>
        [Required]
        public string[] DeviceIds { get; set; }

        /// <summary>
        /// Represents action details
        /// </summary>
        [Required]
        public ActionBase ActionInfo { get; set; }
    }
}
