using System;
using System.Threading.Tasks;

using Dratavo.DorriRo.Framework.Caching.Implementation.Services;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.MobiControl.Providers;
using Dratavo.DorriRo.Framework.Security;
using Xunit;

namespace Backend.Tests.MobiControl
{
    public class CachedLicenseDataProviderTests
    {
        internal static CachedLicenseDataProvider CreateProvider(FakeMcConnectionsDataProvider dataProvider) =>
            new CachedLicenseDataProvider(
                dataProvider,
                new MemoryCacheStorage(TimeSpan.FromHours(1), false),
                RsaKey.CreateKey(Dratavo.DorriRo.Framework.Security.Properties.Resources.HelpDeskLicense_PublicKey, isPublic: true));

        internal static LicenseDetails ActiveLicenseWithForeignSignature() => new LicenseDetails
        {
            LicenseStartDate = DateTime.UtcNow.AddDays(-1),
            LicenseEndDate = DateTime.UtcNow.AddYears(1),
            LicenseType = LicenseType.FederalKey,
            NumberOfUsers = 10,
            LicenseSignature = Convert.ToBase64String(new byte[256])
        };

        [Fact]
        public async Task CheckLicense_RefusesAnActiveLicenceThatDoesNotVerify_ForTheDefaultAndEveryOtherConnection()
        {
            var dataProvider = new FakeMcConnectionsDataProvider();
            dataProvider.Licenses[0] = ActiveLicenseWithForeignSignature();
            dataProvider.Licenses[2] = ActiveLicenseWithForeignSignature();
            var provider = CreateProvider(dataProvider);

            Assert.Equal(LicenseStatus.Active, (await provider.GetLicenseDetailsAsync()).Status);
            Assert.False(await provider.CheckLicenseAsync());
            Assert.False(await provider.CheckLicenseAsync(2));
        }
    }
}
