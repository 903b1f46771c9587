using System.Collections.Generic;

using Dratavo.Api.Metadata;

using Dratavo.MobiControl.Contracts.PublicApi.AndroidFirmwareUpgrade;

namespace Dratavo.MobiControl.Contracts.PublicApi.Controllers
{
    [RoutePrefix("androidFirmwareUpgrade")]
    public interface IAndroidFirmwareUpgradeController
    {
        /// <summary>
        /// Get list of android firmware versions for provided client (Samsung or Other)
        /// </summary>
        /// <param name="clientType">Supported client types</param>
        /// <param name="model">We can specify a specific model name to filter only specific versions for specific model.</param>
        /// <param name="carrierCode">We can specify a carrier code (Example: T-Mobile)</param>
        /// <param name="currentFirmwareVersion">We can specify a current firmware version and get only newer (higher) versions that can apply</param>
        /// <param name="groupId">We can specify a group id and get only versions that are set for the specified group</param>
        /// <param name="licenseName">We can specify a license name and get only versions that can apply for the specified license</param>
        /// <returns>All firmware versions for provided client that were checked for filters provided in method parameters</returns>
        [HttpGet, Route("availableFirmwareVersions")]
        IEnumerable<AndroidFirmwareVersion> GetAndroidFirmwareVersions(
            [FromUri]AndroidFirmwareUpgradeClientType clientType,
            [FromUri]string model,
            [FromUri]string carrierCode,
            [FromUri]string currentFirmwareVersion,
            [FromUri]string groupId,
            [FromUri]string licenseName);

        /// <summary>
        /// Add new firmware upgrades
        /// </summary>
        /// <param name="firmwareUpgrades">0 or more AndroidFirmwareUpgradeRequest objects</param>
        [HttpPost, Route("setAndroidFirmwwareUpgrades")]
        void SetAndroidFirmwwareUpgrades([FromBody]AndroidFirmwareUpgradeRequest[] firmwareUpgrades);
    }
}
