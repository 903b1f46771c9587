/*
 * Action request for DeviceAction.SendScriptViaSms whose only payload is Message; Required fails
 * null, empty or whitespace-only text and reports the MsgRequiredProperty resource message.
 */
using System.ComponentModel.DataAnnotations;
using Dratavo.MobiControl.Contracts.PublicApi.Properties;
using Dratavo.MobiControl.Enums.DeviceActions;

namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    public class SendScriptViaSmsAction : ActionBase
    {
        public SendScriptViaSmsAction()
        {
            Action = DeviceAction.SendScriptViaSms;
        }

        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = ResourceKeys.MsgRequiredProperty,
            ErrorMessageResourceType = typeof(ValidationMessages))]
        public string Message { get; set; }
    }
}
