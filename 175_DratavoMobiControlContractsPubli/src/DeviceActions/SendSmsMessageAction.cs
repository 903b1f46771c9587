/*
 * Action request for DeviceAction.SendSmsMessage that carries one text message, validated by
 * attributes.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using System.ComponentModel.DataAnnotations;
    using Properties;
    using Dratavo.MobiControl.Enums.DeviceActions;

    public class SendSmsMessageAction : ActionBase
    {
        public SendSmsMessageAction()
        {
            Action = DeviceAction.SendSmsMessage;
        }

        /// <summary>
        /// The message must not be blank and may have at most 200 characters; a 201-character text
        /// fails with the Max200Character message.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = ResourceKeys.MsgRequiredProperty,
           ErrorMessageResourceType = typeof(ValidationMessages))]
        [StringLength(200, ErrorMessageResourceType = typeof(ValidationMessages), ErrorMessageResourceName = ResourceKeys.Max200Character)]
        public string Message { get; set; }
    }
}
