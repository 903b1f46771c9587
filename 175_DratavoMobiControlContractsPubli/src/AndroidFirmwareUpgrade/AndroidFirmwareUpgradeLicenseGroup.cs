using System.ComponentModel.DataAnnotations;

namespace Dratavo.MobiControl.Contracts.PublicApi.AndroidFirmwareUpgrade
{
    public class AndroidFirmwareUpgradeLicenseGroup
    {
        public AndroidFirmwareUpgradeLicense License { get; set; }

        /// <summary>
        /// On retrieval, this field will be null
        /// </summary>
        public AndroidFirmwareUpgradeGroup Group { get; set; }
    }
}
