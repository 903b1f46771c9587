/*
 * Firmware upgrade state for one device: enrolment status, target version, delivery window,
 * upgrade status and license group. It has no DataContract or DataMember attributes, so
 * DataContractSerializer includes every public read/write property.
 */
using System;
using Dratavo.MobiControl.Contracts.PublicApi.AndroidFirmwareUpgrade;

namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    public class DeviceFirmwareUpgrade
    {
        public string DeviceId { get; set; }

        public AndroidFirmwareUpgradeEnrolmentStatus EnrolmentStatus { get; set; }

        public AndroidFirmwareVersion TargetFirmwareVersion { get; set; }

        public DateTime? DeliveryStartDate { get; set; }

        public DateTime? DeliveryEndDate { get; set; }

        public AndroidFirmwareUpgradeStatus FirmwareUpgradeStatus { get; set; }

        public AndroidFirmwareUpgradeLicenseGroup AndroidFirmwareUpgradeLicenseGroup { get; set; }
    }
}
