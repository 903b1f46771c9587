// Stand-in for the maker's licence server (the far end of the IDratavoLicenseService client), which cannot be had here.
// It always refuses: an activation is denied, and no installation has a licence (no dates, so the status is not valid).
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Service.Contracts.DratavoLicense;

namespace DratavoLicenseServer
{
    public class RefusingLicenseService : IDratavoLicenseService
    {
        public IConnection Connection => null;

        public Task<LicenseDetails> ActivateLicense(string serialKey, string installationId) => Task.FromResult(new LicenseDetails
        {
            DorriRoInstallationId = installationId,
            ErrorStatus = LicenseDetailErrorStatus.CustomerAccessDenied,
            ErrorMessage = "The licence server refused the serial key."
        });

        public Task<LicenseDetails> GetLicense(string installationId) => Task.FromResult(new LicenseDetails
        {
            DorriRoInstallationId = installationId,
            ErrorStatus = LicenseDetailErrorStatus.CustomerAccessDenied,
            ErrorMessage = "The licence server has no licence for this installation."
        });

        public Task<HealthCheckResult> HealthCheck(params string[] healthCheckTypes) => Task.FromResult(new HealthCheckResult());

        public Task<HealthCheckResult> HealthCheck(HealthCheckRequestModel healthCheckRequest) => Task.FromResult(new HealthCheckResult());
    }
}
