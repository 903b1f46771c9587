/*
 * Request body for a device action, checked by data annotations whose error messages come from
 * ValidationMessages.
 */
using Dratavo.MobiControl.Contracts.PublicApi.Properties;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public class DeviceActionInfo
    {
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationMessages), ErrorMessageResourceName = "msg_requiredProperty")]
        public Enums.DeviceActions.DeviceAction Action { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Accepts an empty string or 2 to 20 digits only, so "" and "12345" pass while "1" or
        /// "+12345" fail; RegularExpression treats null as valid.
        /// </summary>
        [RegularExpression(@"^$|^\d{2,20}$", ErrorMessageResourceType = typeof(ValidationMessages), ErrorMessageResourceName = "msg_digitsOrEmpty")]
        public string PhoneNumber { get; set; }
    }
}
