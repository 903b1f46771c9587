/*
 * Links a device group to a firmware upgrade license along with its used seat count.
 */
using System.ComponentModel.DataAnnotations;

namespace Dratavo.MobiControl.Contracts.PublicApi.AndroidFirmwareUpgrade
{
    public class AndroidFirmwareUpgradeGroup
    {
        public string GroupId { get; set; }

        public int UsedSeats { get; set; }
    }
}
