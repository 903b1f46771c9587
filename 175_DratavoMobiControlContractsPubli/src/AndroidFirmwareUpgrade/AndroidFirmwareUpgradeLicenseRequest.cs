using System.ComponentModel.DataAnnotations;

namespace Dratavo.MobiControl.Contracts.PublicApi.AndroidFirmwareUpgrade
{
    public class AndroidFirmwareUpgradeLicenseRequest
    {
        public AndroidFirmwareUpgradeClientType ClientType { get; set; }

        public AndroidFirmwareUpgradeLicense License { get; set; }

        /// <summary>
        /// If this field is not null, then after creating a license
        /// group will be associated with newly created a license
        /// </summary>
        public string GroupId { get; set; }
    }
}
