using System.Collections.Generic;

using Dratavo.Api.Metadata;

using Dratavo.MobiControl.Contracts.PublicApi.AndroidFirmwareUpgrade;

namespace Dratavo.MobiControl.Contracts.PublicApi.Controllers
{
    [RoutePrefix("androidFirmwareUpgrade/licenses")]
    public interface IAndroidFirmwareUpgradeLicenseController
    {
        [HttpPost, Route("")]
        AndroidFirmwareUpgradeLicense AddLicense([FromBody]AndroidFirmwareUpgradeLicenseRequest license);

        /// <summary>
        /// Get licenses for specific client. License is OK when used seats is less or equal to 98% of total seats.
        /// </summary>
        /// <param name="clientType">client type (samsung or other)</param>
        /// <param name="minimumRequiredNumberOfLicenses">The number of licenses that is required (each license can have multiple seats and multiple licenses can be used to be added in the most comfortable way when we need to add licenses for a large number of devices)</param>
        /// <returns>Enumerable of available licenses</returns>
        [HttpGet, Route("")]
        IEnumerable<AndroidFirmwareUpgradeLicense> GetLicenses(
            [FromUri]AndroidFirmwareUpgradeClientType clientType,
            [FromUri]int minimumRequiredNumberOfLicenses);

        /// <summary>
        /// Get all groups that are set for devices for provided license name.
        /// This identifies what devices were associated with specific license. All devices in the child of provided group are included in this scope
        /// </summary>
        [HttpGet, Route("{licenseName}/groups")]
        IEnumerable<AndroidFirmwareUpgradeGroup> GetLicenseGroups([FromUri]string licenseName);

        /// <summary>
        /// Associate group with license
        /// </summary>
        /// <param name="licenseName">license name</param>
        /// <param name="licenseGroup">request object</param>
        [HttpPost, Route("{licenseName}/groups")]
        AndroidFirmwareUpgradeGroup AddLicenseGroup([FromUri] string licenseName, [FromBody]AndroidFirmwareUpgradeLicenseGroupRequest licenseGroup);

        [HttpDelete, Route("{licenseName}/groups/{groupId}")]
        void DeleteLicenseGroup([FromUri] string licenseName, [FromUri] string groupId);
    }
}
