using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.MobiControl.Contracts.PublicApi.AndroidFirmwareUpgrade
{
    public class AndroidFirmwareUpgradeRequest
    {
        public AndroidFirmwareUpgradeClientType ClientType { get; set; }

        public AndroidFirmwareUpgradeFilterRequest Filter { get; set; }

        public AndroidFirmwareVersion TargetFirmwareVersion { get; set; }

        /// <summary>
        /// By this date each device will install the firmware update
        /// If this value is not provided or it is in the past, the new firmware will be delivered ASAP
        /// </summary>
        public DateTime? DeliveryStartDate { get; set; }

        /// <summary>
        /// By this date each device will reboot and start installation of the firmware upgrade
        /// By default, if this value is not provided the reboot will start immediately after this API is called
        /// </summary>
        public DateTime? DeliveryEndDate { get; set; }

        /// <summary>
        /// List of devices that will be included to the firmware upgrade. If this property is set, then Filter property is ignored.
        /// Ids are integer and they are separated by comma - e.g: 1, 10, 50
        /// </summary>
        public ICollection<string> DeviceIds { get; set; }
    }
}
