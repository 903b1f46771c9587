/*
 * Action request for DeviceAction.SendScript that carries the script text in Message, which
 * Required rejects when it is null, empty or whitespace. QueueMessagesOfflineDevices is a plain
 * flag that defaults to false.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using System.ComponentModel.DataAnnotations;
    using Properties;
    using Dratavo.MobiControl.Enums.DeviceActions;

    public class SendScriptAction : ActionBase
    {
        public SendScriptAction()
        {
            Action = DeviceAction.SendScript;
        }

        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = ResourceKeys.MsgRequiredProperty,
           ErrorMessageResourceType = typeof(ValidationMessages))]
        public string Message { get; set; }

        public bool QueueMessagesOfflineDevices { get; set; }
    }
}
