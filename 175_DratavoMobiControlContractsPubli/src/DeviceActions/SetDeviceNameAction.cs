/*
 * Action request for DeviceAction.ChangeDeviceName that uses the same name pattern as RenameAction
 * but sets no length cap.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using System.ComponentModel.DataAnnotations;
    using Properties;
    using Dratavo.MobiControl.Enums.DeviceActions;

    public class SetDeviceNameAction : ActionBase
    {
        public SetDeviceNameAction()
        {
            Action = DeviceAction.ChangeDeviceName;
        }

        /// <summary>
        /// The pattern rejects leading whitespace and the characters $ * [ ] { } ; " &lt; &gt; / |
        /// \ ? anywhere in the name; for example, "Kiosk 7" passes and "Kiosk*7" fails.
        /// </summary>
        private const string ModelNameValidCharacterPattern = @"^[^\s$*\[\]\{\};""<>/|\\?][^$*\[\]\{\};""<>/|\\?]*$";
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = ResourceKeys.MsgRequiredProperty,
           ErrorMessageResourceType = typeof(ValidationMessages))]
        [RegularExpression(ModelNameValidCharacterPattern, ErrorMessageResourceName = ResourceKeys.MsgInvalidChar, ErrorMessageResourceType = typeof(ValidationMessages))]
        public string Name { get; set; }
    }
}
