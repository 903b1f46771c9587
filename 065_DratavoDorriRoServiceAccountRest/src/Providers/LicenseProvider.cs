using System;
using System.Threading.Tasks;
using log4net;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Service.Account.RestApi.Models;
using Dratavo.DorriRo.Service.Contracts.DratavoLicense;

namespace Dratavo.DorriRo.Service.Account.RestApi.Providers
{
    /// <summary>
    /// Keeps the stored licence details and asks the licence server for new ones: on a forced
    /// refresh and when a serial key is activated. Only an answer without an error is stored.
    /// </summary>
    public class LicenseProvider : ILicenseProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(LicenseProvider));
        private readonly IDratavoLicenseService _licenseService;
        private readonly IMcConnectionsProvider _mcConnectionsProvider;
        private readonly ILicenseDataProvider _licenseDataProvider;
        private readonly IMcLicenseProvider _mcLicenseProvider;
        private readonly IRsaKey _rsaKey;
        private readonly IMessenger _messenger;

        public LicenseProvider(IDratavoLicenseService licenseService, IMcConnectionsProvider mcConnectionsProvider,
            ILicenseDataProvider licenseDataProvider, IMcLicenseProvider mcLicenseProvider, IRsaKey rsaKey, IMessenger messenger)
        {
            _licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));
            _mcConnectionsProvider = mcConnectionsProvider;
            _licenseDataProvider = licenseDataProvider ?? throw new ArgumentNullException(nameof(licenseDataProvider));
            _mcLicenseProvider = mcLicenseProvider;
            _rsaKey = rsaKey;
            _messenger = messenger;
        }

        public LicenseDetails GetLicenseDetails(int? mcConnectionId = null, bool forceRefresh = false)
        {
            var details = _licenseDataProvider.GetLicenseDetailsAsync(mcConnectionId).GetAwaiter().GetResult() ?? new LicenseDetails();
            if (forceRefresh && !string.IsNullOrEmpty(details.DorriRoInstallationId))
            {
                var remote = _licenseService.GetLicense(details.DorriRoInstallationId).GetAwaiter().GetResult();
                if (remote != null && remote.ErrorStatus == LicenseDetailErrorStatus.None)
                {
                    UpdateLicenseSettings(remote, mcConnectionId).GetAwaiter().GetResult();
                    return remote;
                }
            }

            return details;
        }

        public Task<LicenseStatus> GetLicenseDetailsStatus(int? mcConnectionId = null)
            => Task.FromResult(GetLicenseDetails(mcConnectionId).Status);

        public LicenseDetails ActivateLicense(LicenseActivationRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);
            var installationId = GetLicenseDetails().DorriRoInstallationId;
            var result = _licenseService.ActivateLicense(request.SerialKey, installationId).GetAwaiter().GetResult()
                         ?? new LicenseDetails { ErrorStatus = LicenseDetailErrorStatus.CustomerAccessDenied };
            if (result.ErrorStatus == LicenseDetailErrorStatus.None)
            {
                UpdateLicenseSettings(result).GetAwaiter().GetResult();
            }
            else
            {
                Log.WarnFormat("The licence server refused the activation: {0}", result.ErrorMessage);
            }

            return result;
        }

        public async Task<LicenseDetails> ActivateSecondaryMobiControlLicense(int mcConnectionId)
        {
            var details = await _licenseDataProvider.GetLicenseDetailsAsync(mcConnectionId);
            return details?.MCInstallationId == null ? null : await _licenseService.GetLicense(details.MCInstallationId);
        }

        public async Task UpdateLicenseSettings(LicenseDetails licenseDetails, int? mcConnectionId = null)
        {
            await _licenseDataProvider.UpdateLicenseDetailsAsync(licenseDetails, mcConnectionId);
            if (_messenger != null)
            {
                await _messenger.PublishAsync("Account.License.Updated", mcConnectionId);
            }
        }
    }
}
