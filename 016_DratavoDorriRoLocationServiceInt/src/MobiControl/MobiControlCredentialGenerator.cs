/*
 * Builds MobiControl credentials for the base credential generator. The key reuses the provider's
 * existing MobiControl key, or a new lowercase GUID if there is none, and the secret is newly
 * generated at CredentialLength on every call.
 */
using Dratavo.DorriRo.LocationService.DataAdapters.Common.Credentials;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Core.Security;

namespace Dratavo.DorriRo.LocationService.Integration.ManagementService.MobiControl;

internal class MobiControlCredentialGenerator : BasicCredentialGenerator
{
    public MobiControlCredentialGenerator()
        : base(DataProviderType.MobiControl)
    {
    }

    protected override DataProviderCredential CreateNewCredentials(CredentialType type, DataProvider? dataProvider)
    {
        // When no MobiControl entry exists, FirstOrDefault yields a default pair whose Value is
        // null, so the null-conditional leaves existingKey null.
        var existingKey = dataProvider?
            .Credentials
            .FirstOrDefault(c => c.Key == CredentialType.Mobicontrol)
            .Value?
            .Key;

        var credentialKey = existingKey ?? Guid.NewGuid().ToString().ToLowerInvariant();
        var secret = GenerateKey.GenerateUniqueKey(CredentialLength);

        return new DataProviderCredential(type, credentialKey, secret);
    }
}
