using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Service.Account.RestApi.Models;

namespace Dratavo.DorriRo.Service.Account.RestApi.Providers
{
    /// <summary>
    /// The licence of the installation (a null connection id) or of a device-server connection.
    /// </summary>
    public interface ILicenseProvider
    {
        LicenseDetails GetLicenseDetails(int? mcConnectionId = null, bool forceRefresh = false);
        Task<LicenseStatus> GetLicenseDetailsStatus(int? mcConnectionId = null);
        LicenseDetails ActivateLicense(LicenseActivationRequest request);
        Task<LicenseDetails> ActivateSecondaryMobiControlLicense(int mcConnectionId);
        Task UpdateLicenseSettings(LicenseDetails licenseDetails, int? mcConnectionId = null);
    }
}
