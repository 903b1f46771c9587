/*
 * Action request for DeviceAction.SetPassword with a Passcode that must not be blank; unlike
 * ResetPasscodeAction, it sets no minimum length.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using System.ComponentModel.DataAnnotations;
    using Properties;
    using Dratavo.MobiControl.Enums.DeviceActions;

    public class SetPasscodeAction : ActionBase
    {
        public SetPasscodeAction()
        {
            Action = DeviceAction.SetPassword;
        }
            
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = ResourceKeys.MsgRequiredProperty,
          ErrorMessageResourceType = typeof(ValidationMessages))]
        public string Passcode { get; set; }
    }
}
