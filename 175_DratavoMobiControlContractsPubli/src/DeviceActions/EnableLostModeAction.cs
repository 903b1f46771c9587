/*
 * Action request for DeviceAction.EnableLostMode that carries a lock message, a phone number and a
 * footnote. Limits are enforced by data annotation attributes whose error texts come from
 * ValidationMessages resource keys, and only Message is required.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using System.ComponentModel.DataAnnotations;
    using Properties;
    using Dratavo.MobiControl.Enums.DeviceActions;

    public class EnableLostModeAction : ActionBase
    {
        public EnableLostModeAction()
        {
            Action = Enums.DeviceActions.DeviceAction.EnableLostMode;
        }

        /// <summary>
        /// Message must be present and at most 512 characters; because AllowEmptyStrings is false,
        /// Required also rejects an empty or whitespace-only message. PhoneNumber and Footnote
        /// carry only StringLength, which lets null through, so they are optional but capped at 32
        /// and 64 characters.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = ResourceKeys.MsgRequiredProperty_EnableLostModeLockMessage,
           ErrorMessageResourceType = typeof(ValidationMessages))]
        [StringLength(512, ErrorMessageResourceType = typeof(ValidationMessages), ErrorMessageResourceName = ResourceKeys.Max512Character_EnableLostModeLockMessage)]
        public string Message { get; set; }

        /// <summary>
        ///     Field for Phone Number
        /// </summary>
        [StringLength(32, ErrorMessageResourceType = typeof (ValidationMessages), ErrorMessageResourceName = ResourceKeys.Max32Character_EnableLostPhoneNumber)]
        public string PhoneNumber { get; set; }

        /// <summary>
        ///     Footnote to be displayed
        /// </summary>
        [StringLength(64, ErrorMessageResourceType = typeof(ValidationMessages), ErrorMessageResourceName = ResourceKeys.Max64Character_EnableLostFootnote)]
        public string Footnote { get; set; }
    }
}
