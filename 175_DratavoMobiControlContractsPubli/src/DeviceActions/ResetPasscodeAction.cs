/*
 * Action request for DeviceAction.ResetPassword that carries the new passcode, validated by
 * attributes.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using System.ComponentModel.DataAnnotations;
    using Properties;
    using Dratavo.MobiControl.Enums.DeviceActions;

    public class ResetPasscodeAction : ActionBase
    {
        public ResetPasscodeAction()
        {
            Action = DeviceAction.ResetPassword;
        }

        /// <summary>
        /// Required rejects a null, empty or whitespace passcode, and MinLength demands at least 4
        /// characters, so "123" fails and "1234" passes; no upper limit applies.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = ResourceKeys.MsgRequiredProperty, ErrorMessageResourceType = typeof(ValidationMessages))]
        [MinLength(4, ErrorMessageResourceName = ResourceKeys.MsgCodeTooShort, ErrorMessageResourceType = typeof(ValidationMessages))]
        public string Passcode { get; set;}
    }
}
