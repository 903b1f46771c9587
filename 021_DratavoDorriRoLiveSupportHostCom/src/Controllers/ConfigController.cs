/*
 * Exposes an authorized PUT endpoint at config/api/v1/mclicense that takes license details from
 * the request, converts them to the shared model and stores them through the injected settings
 * provider.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.LiveSupport.Host.Common.Contracts;
using Dratavo.DorriRo.LiveSupport.Share.Settings;

namespace Dratavo.DorriRo.LiveSupport.Host.Common.Controllers
{
    [Authorize]
    [ApiController]
    [Route( "config/api/v1" )]
    public class ConfigController : ControllerBase
    {
        private readonly ISettingsDataProvider _settingsDataProvider;

        public ConfigController(
            ISettingsDataProvider settingsDataProvider )
        {
            _settingsDataProvider = settingsDataProvider;
        }

        [HttpPut( "mclicense" )]
        public async Task ConfigureMcLicense( McLicenseDetails licenseDetails )
        {
            // The explicit cast parses InstallationId first, so a malformed id throws before
            // anything is stored.
            await _settingsDataProvider.SetMcLicenseDetails( (Share.Model.Configuration.McLicenseDetails)licenseDetails );
        }
    }
}
