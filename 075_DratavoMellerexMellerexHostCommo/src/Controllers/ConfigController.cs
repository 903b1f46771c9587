/*
 * Exposes an authorized PUT endpoint at config/api/v1/mclicense. It converts the transport license
 * details to the domain type with an explicit cast and stores them through the injected settings
 * provider.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Dratavo.Mellerex.Mellerex.Host.Common.Contracts;
using Dratavo.Mellerex.Share.Settings;

namespace Dratavo.Mellerex.Mellerex.Host.Common.Controllers;

[ApiController]
[Authorize]
[Route("config/api/v1")]
public class ConfigController : ControllerBase
{
    private readonly ISettingsDataProvider m_settingsDataProvider;

    public ConfigController(ISettingsDataProvider settingsDataProvider)
    {
        m_settingsDataProvider = settingsDataProvider;
    }

    [HttpPut]
    [Route("mclicense")]
    public async Task ConfigureMcLicense(McLicenseDetails licenseDetails)
    {
        // The cast calls Guid.Parse on InstallationId, so an ID that is not a GUID throws before
        // anything is stored.
        await m_settingsDataProvider.SetMcLicenseDetails((Dratavo.Mellerex.Share.Model.Configuration.McLicenseDetails)licenseDetails);
    }
}
