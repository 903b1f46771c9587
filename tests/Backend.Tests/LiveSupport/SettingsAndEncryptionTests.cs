using Dratavo.DorriRo.LiveSupport.Encryption;
using Dratavo.DorriRo.LiveSupport.Share.Settings;
using Dratavo.DorriRo.LiveSupport.Share.Settings.DataAccess;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Backend.Tests.LiveSupport;

public class SettingsAndEncryptionTests
{
    private readonly FakeAdoSettingsDataProvider _rows = new();

    private SqlSettingsDataProvider Settings => new(_rows, NullLogger<SqlSettingsDataProvider>.Instance);

    [Fact]
    public void ChatTextRoundTripsThroughTheKeyStoredInSettings()
    {
        var cipher = new ChatEncryptor(Settings).Encrypt("Hello from the device");

        // The first encryptor created the key and stored it; a later one reads it back.
        Assert.StartsWith("$9$", Assert.Single(_rows.Rows, r => r.Name == "ApiTokenSecret").Value);
        Assert.Equal("Hello from the device", new ChatEncryptor(Settings).Decrypt(cipher));
        Assert.Null(new ChatEncryptor(Settings).Decrypt(null));
    }

    [Fact]
    public async Task StoredKeyWithoutTheProtectionPrefixIsNotRead()
    {
        _rows.Rows.Add(new SettingsData { Name = "ApiTokenSecret", Value = Convert.ToBase64String(new byte[] { 1, 2, 3 }) });

        Assert.Null(await Settings.ReadEncryptedKey());
    }

    [Theory]
    [InlineData("{\"mcRegistrationCode\":\"REG\",\"mcInstallationId\":\"{6f1c0a52-2b1e-4c55-8d2f-3b2a1c0d9e8f}\"}", true)]
    [InlineData("{\"mcRegistrationCode\":\"REG\",\"mcInstallationId\":\"not-a-guid\"}", false)]
    public async Task LicenceDetailsAcceptABracedInstallationIdAndRefuseAMalformedOne(string json, bool parsed)
    {
        _rows.Rows.Add(new SettingsData { Name = "McLicenseDetails", Value = json });

        var details = await Settings.GetMcLicenseDetails();

        Assert.Equal(parsed, details != null);
        if (parsed) Assert.Equal(Guid.Parse("6f1c0a52-2b1e-4c55-8d2f-3b2a1c0d9e8f"), details.McInstallationId);
    }
}
