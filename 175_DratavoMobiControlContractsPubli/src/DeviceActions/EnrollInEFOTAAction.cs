using Newtonsoft.Json;
using Dratavo.MobiControl.Enums.DeviceActions;

namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    public class EnrollInEFOTAAction : ActionBase
    {
        public EnrollInEFOTAAction()
        {
            Action = DeviceAction.EnrollInEFOTA;
        }

        [JsonConstructor]
        public EnrollInEFOTAAction(string licenseName, string corpId) : this()
        {
            LicenseName = licenseName;
            CorpId = corpId;
        }

        /// <summary>
        ///     Android license Name, Here for EFOTA deployment we will use name “EFOTA”
        /// </summary>
        public string LicenseName { get; set; }

        /// <summary>
        ///     Corporation ID, provided by Knox (E payment, print invoice or email to Samsung KNOX support)
        /// </summary>
        public string CorpId { get; set; }

    }
}
