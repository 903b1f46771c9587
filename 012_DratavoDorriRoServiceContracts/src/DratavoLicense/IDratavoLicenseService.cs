using Dratavo.Api.Metadata;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Security;

namespace Dratavo.DorriRo.Service.Contracts.DratavoLicense;

/// <summary>
/// The client of the maker's licence server: activates a serial key for an installation and
/// reads an installation's licence. A refusal comes back as the details' ErrorStatus.
/// </summary>
[ServiceClient("dratavoLicense")]
[RoutePrefix("")]
public interface IDratavoLicenseService : IBasicConnection
{
    [HttpPost]
    [Route("activate")]
    Task<LicenseDetails> ActivateLicense(string serialKey, string installationId);

    [HttpGet]
    [Route("{installationId}")]
    Task<LicenseDetails> GetLicense(string installationId);
}
