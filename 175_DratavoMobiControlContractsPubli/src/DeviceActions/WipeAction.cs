/*
 * Action request for DeviceAction.EraseData whose JSON constructor copies six wipe options and
 * parses the remote wipe type string into RemoteWipeType. It accepts either the member's number or
 * its exact name and throws ContractValidationException for input it cannot map. The parameterless
 * constructor leaves every flag false and the wipe type at its default.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using System.ComponentModel.DataAnnotations;
    using Newtonsoft.Json;
    using Properties;
    using Dratavo.MobiControl.Enums.DeviceActions;

    public class WipeAction : ActionBase
    {
        public WipeAction()
        {
            Action = DeviceAction.EraseData;
        }

        [JsonConstructor]
        public WipeAction(bool wipeSdCard, bool bypassFactoryResetProtection, bool revokeCertificates, string pin, string remoteWipeType, bool preserveDataPlan, bool disallowProximitySetup) : this()
        {
            WipeSdCard = wipeSdCard;
            BypassFactoryResetProtection = bypassFactoryResetProtection;
            RevokeCertificates = revokeCertificates;
            Pin = pin;
            PreserveDataPlan = preserveDataPlan;
            DisallowProximitySetup = disallowProximitySetup;

            int intValue;
            // For example, "2" becomes the member whose value is 2 when one is defined, while "99"
            // with no such member throws; every string that parses as an integer takes this
            // branch, never the name lookup.
            if (int.TryParse(remoteWipeType, out intValue))
            {
                if (typeof(RemoteWipeType).IsEnumDefined(intValue))
                {
                    RemoteWipeType = (RemoteWipeType) intValue;
                }
                else
                {
                    throw new ContractValidationException("Invalid remote wipe type");
                }
            }
            else
            {
                // A null or empty wipe type maps to the default member; any other text must name a
                // member exactly, including case.
                if (string.IsNullOrEmpty(remoteWipeType))
                {
                    RemoteWipeType = default(RemoteWipeType);
                }
                else if (typeof(RemoteWipeType).IsEnumDefined(remoteWipeType))
                {
                    RemoteWipeType = (RemoteWipeType) System.Enum.Parse(typeof (RemoteWipeType), remoteWipeType);
                }
                else
                {
                    throw new ContractValidationException("Invalid remote wipe type");
                }
            }
        }

        public bool WipeSdCard { get; set; }

        public bool BypassFactoryResetProtection { get; set; }

        public bool RevokeCertificates { get; set; }

        /// <summary>
        /// The Pin is optional because the regular expression check lets null or empty through;
        /// otherwise it must be exactly six digits 0-9, so "123456" passes while "12345" and
        /// "12a456" fail.
        /// </summary>
        private const string PinValidCharacterPattern = "^[0-9]{6,6}$";
        [RegularExpression(PinValidCharacterPattern)]
        public string Pin { get; set; }

        public RemoteWipeType RemoteWipeType { get; set; }

        public bool PreserveDataPlan { get; set; }

        public bool DisallowProximitySetup { get; set; }
    }
}
