/*
 * Action request for DeviceAction.UpdateWindowsLicense whose JSON constructor stores the license
 * text and resolves the type string to UpdateLicenseType, either by number or by name. It throws
 * ContractValidationException for anything it cannot map, and the parameterless constructor leaves
 * Type at its default.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Dratavo.MobiControl.Contracts.PublicApi.Properties;
using Dratavo.MobiControl.Enums.DeviceActions;

namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    public class UpdateLicenseAction : ActionBase
    {
        public UpdateLicenseAction()
        {
            Action = DeviceAction.UpdateWindowsLicense;
        }

        [JsonConstructor]
        public UpdateLicenseAction(string type, string license) : this()
        {
            // License is assigned before the type is parsed, but a type failure throws, so no
            // object is returned with a bad type.
            License = license;

            int intValue;
            // Numeric strings are tried first: "1" becomes the member whose value is 1 if one is
            // defined, and an undefined number such as "99" throws.
            if (int.TryParse(type, out intValue))
            {
                if (typeof(UpdateLicenseType).IsEnumDefined(intValue))
                {
                    Type = (UpdateLicenseType)intValue;
                }
                else
                {
                    throw new ContractValidationException("Invalid type");
                }
            }
            else
            {
                // A null or empty type picks the default enum value; any other text must match a
                // member name exactly, including case, or it throws.
                if (string.IsNullOrEmpty(type))
                {
                    Type = default(UpdateLicenseType);
                }
                else if (typeof(UpdateLicenseType).IsEnumDefined(type))
                {
                    Type = (UpdateLicenseType)System.Enum.Parse(typeof(UpdateLicenseType), type);
                }
                else
                {
                    throw new ContractValidationException("Invalid type");
                }
            }
        }
        
        public UpdateLicenseType Type { get; set; }

        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = ResourceKeys.MsgRequiredProperty,
          ErrorMessageResourceType = typeof(ValidationMessages))]
        public string License { get; set; }

    }
}
