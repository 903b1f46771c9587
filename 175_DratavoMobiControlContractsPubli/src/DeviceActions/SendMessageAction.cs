/*
 * Action request for DeviceAction.SendNotification whose JSON constructor turns the message box
 * type and display duration from strings into typed values. It throws ContractValidationException
 * on input it cannot map. The parameterless constructor leaves MessageType at its default and
 * DisplayDuration at 0. A display duration may be a DisplayDurationType name or a plain number
 * from 5 to 600.
 */
using Newtonsoft.Json;

namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Globalization;
    using Properties;
    using Dratavo.MobiControl.Enums.DeviceActions;

    public class SendMessageAction : ActionBase
    {
        /// <summary>
        /// These bounds apply only to a numeric display duration; named DisplayDurationType values
        /// skip this range check.
        /// </summary>
        private const int MinDisplayDuration = 5;
        private const int MaxDisplayDuration = 600;

        public SendMessageAction()
        {
            Action = DeviceAction.SendNotification;
        }

        [JsonConstructor]
        public SendMessageAction(string message, bool queueForOfflineDelivery, string messageType, string displayDuration)
            : this()
        {
            // A null or empty type falls back to the enum's default value instead of failing.
            if (string.IsNullOrEmpty(messageType))
            {
                MessageType = default(DeviceMessageBoxType);
            }
            else if (typeof(DeviceMessageBoxType).IsEnumDefined(messageType))
            {
                // IsEnumDefined with a string matches member names exactly, so a name in a
                // different case, or a numeric string such as "1", fails the check above and
                // throws.
                MessageType = (DeviceMessageBoxType)Enum.Parse(typeof(DeviceMessageBoxType), messageType);
            }
            else
            {
                throw new ContractValidationException("Invalid message box type");
            }

            Message = message;
            QueueForOfflineDelivery = queueForOfflineDelivery;


            // validating Display Deration
            if (string.IsNullOrEmpty(displayDuration))
            {
                // An absent duration stores 0 and returns early, skipping the name and range
                // checks below.
                DisplayDuration = 0;
                return;
            }
            else if(typeof(DisplayDurationType).IsEnumDefined(displayDuration))
            {
                // A named duration is stored as that member's underlying integer value.
                DisplayDuration = (int)Enum.Parse(typeof(DisplayDurationType), displayDuration);
            }
            else
            {
                int result;
                if (int.TryParse(displayDuration, out result))
                {
                    // For example, "4" and "601" throw while "5" and "600" pass; text such as
                    // "ten" fails TryParse and throws in the else branch below.
                    if (result < MinDisplayDuration || result > MaxDisplayDuration)
                    {
                        throw new ContractValidationException(string.Format(CultureInfo.InvariantCulture, "Display duration: Value cannot be less than {0} or greater than {1}", MinDisplayDuration, MaxDisplayDuration));
                    }
                    DisplayDuration = result;
                }
                else
                {
                    throw new ContractValidationException(string.Format(CultureInfo.InvariantCulture, "Invalid Display duration: {0}", displayDuration));
                }
            }
        }

        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = ResourceKeys.MsgRequiredProperty,
            ErrorMessageResourceType = typeof(ValidationMessages))]
        public string Message { get; set; }

        public bool QueueForOfflineDelivery { get; set; }

        public DeviceMessageBoxType MessageType { get; set; }

        public int DisplayDuration { get; set; }
    }
}
