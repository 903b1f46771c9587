using System;
using System.Security.Cryptography;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Properties;
using Newtonsoft.Json;
using Xunit;

namespace Backend.Tests.FrameworkSecurity
{
    public class LicenseDetailsTests
    {
        [Theory]
        [InlineData(-30, 30, "Active")]
        [InlineData(-30, -1, "Expired")]
        [InlineData(null, null, "Inactive")]
        public void Status_FollowsTheLicenseDates(int? startDays, int? endDays, string expected)
        {
            var license = new LicenseDetails
            {
                LicenseStartDate = startDays.HasValue ? DateTime.UtcNow.AddDays(startDays.Value) : null,
                LicenseEndDate = endDays.HasValue ? DateTime.UtcNow.AddDays(endDays.Value) : null
            };

            Assert.Equal(Enum.Parse<LicenseStatus>(expected), license.Status);
            Assert.Contains($"\"status\":\"{expected}\"", JsonConvert.SerializeObject(license));
        }

        [Fact]
        public void Verify_RefusesALicenseWhoseSignatureDoesNotCheckOut()
        {
            var license = new LicenseDetails
            {
                LicenseStartDate = DateTime.UtcNow.AddDays(-1),
                LicenseEndDate = DateTime.UtcNow.AddDays(300),
                DorriRoInstallationId = "1",
                MCInstallationId = "2",
                NumberOfUsers = 5,
                LicenseSignature = "bm90IGEgc2lnbmF0dXJl"
            };

            // The shipped public key is empty: nothing verifies against it.
            Assert.False(license.Verify(RsaKey.CreateKey(Resources.HelpDeskLicense_PublicKey, true)));
            // A signature that is not the key's own is refused.
            Assert.False(license.Verify(RsaKey.CreateKey(RSA.Create(2048).ToXmlString(false), true)));
        }
    }
}
