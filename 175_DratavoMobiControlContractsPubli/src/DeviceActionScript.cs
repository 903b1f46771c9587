/*
 * A script with an Id; Required with AllowEmptyStrings false rejects a null, empty or
 * whitespace-only Name or Content.
 */
using System.ComponentModel.DataAnnotations;

namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public class DeviceActionScript
    {
        public int Id { get; set; }

        [Required(AllowEmptyStrings = false)]
        public string Name { get; set; }

        [Required(AllowEmptyStrings = false)]
        public string Content { get; set; }
    }
}
