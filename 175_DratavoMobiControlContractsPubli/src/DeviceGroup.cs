/*
 * Device group contract whose Name, Path, Icon and Kind are checked by data annotations, with
 * error text taken from ValidationMessages; VirtualDeviceGroup inherits all of these rules.
 */
using Dratavo.MobiControl.Contracts.PublicApi.Properties;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public class DeviceGroup
    {
        /// <summary>
        /// Name must be non-blank, at most 255 characters, and contain none of &lt; &gt; { } ; % *
        /// $ , [ ] \ | ? " /, so "Sales East" passes while "Sales/East" fails on the slash.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationMessages), ErrorMessageResourceName = "msg_requiredProperty")]
        [RegularExpression("^[^<>{};%*$,\\[\\]\\\\\\|\\?\"\\/]+$", ErrorMessageResourceType = typeof(ValidationMessages), ErrorMessageResourceName = "msg_invalidChar")]
        [StringLength(255, ErrorMessageResourceType = typeof (ValidationMessages), ErrorMessageResourceName = "msg_max255Character_deviceGroupName")]
        public string Name { get; set; }

        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationMessages), ErrorMessageResourceName = "msg_requiredProperty")]
        public string Path { get; set; }

        [Required(ErrorMessageResourceType = typeof(ValidationMessages), ErrorMessageResourceName = "msg_requiredProperty")]
        public DeviceGroupIcon Icon { get; set; }

        [Required(ErrorMessageResourceType = typeof(ValidationMessages), ErrorMessageResourceName = "msg_requiredProperty")]
        public DeviceGroupKind Kind { get; set; }

        public string ReferenceId { get; set; }
    }
}
