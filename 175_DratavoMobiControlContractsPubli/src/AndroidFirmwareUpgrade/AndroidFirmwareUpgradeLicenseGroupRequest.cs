/*
 * Body for associating a group with a license; the license name comes from the route, not this
 * object.
 */
using System.ComponentModel.DataAnnotations;

namespace Dratavo.MobiControl.Contracts.PublicApi.AndroidFirmwareUpgrade
{
    public class AndroidFirmwareUpgradeLicenseGroupRequest
    {
        public string GroupId { get; set; }

        public AndroidFirmwareUpgradeClientType ClientType { get; set; }
    }
}
