/*
 * Action request mapped to DeviceAction.ChangeHardwareId that carries a single Name, which is
 * validated by attributes.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using System.ComponentModel.DataAnnotations;
    using Properties;
    using Dratavo.MobiControl.Enums.DeviceActions;

    public class RenameAction : ActionBase
    {
        public RenameAction()
        {        
            Action = DeviceAction.ChangeHardwareId;
        }

        /// <summary>
        /// The first character may not be whitespace or any of $ * [ ] { } ; " &lt; &gt; / | \ ?.
        /// Later characters exclude the same set but allow spaces, so "Lab 01" passes while " Lab"
        /// and "a;b" fail.
        /// </summary>
        private const string ModelNameValidCharacterPattern = @"^[^\s$*\[\]\{\};""<>/|\\?][^$*\[\]\{\};""<>/|\\?]*$";
        /// <summary>
        /// Required rejects a null, empty or whitespace name, and StringLength caps it at 250
        /// characters.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = ResourceKeys.MsgRequiredProperty,
           ErrorMessageResourceType = typeof(ValidationMessages))]
        [RegularExpression(ModelNameValidCharacterPattern, ErrorMessageResourceName = ResourceKeys.MsgInvalidChar, ErrorMessageResourceType = typeof(ValidationMessages))]
        [StringLength(250, ErrorMessageResourceType = typeof(ValidationMessages), ErrorMessageResourceName = ResourceKeys.Max250Character)]
        public string Name { get; set; }
    }
}
