using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.Integration.ManagementService.MobiControl;

/// <summary>
/// Extensions on data providers and related entities.
/// </summary>
internal static class DataProviderExtensions
{
    /// <summary>
    /// Checks if the MobiControl data provider's credential is valid.
    /// </summary>
    /// <param name="provider">The provider to check.</param>
    /// <param name="credential">The credential on the provider.</param>
    /// <returns>True if the credential is valid.</returns>
    internal static bool IsProviderCredentialValid(this DataProvider provider, out DataProviderCredential credential)
    {
        // A missing credential and a blank secret both count as invalid.
        if (!provider.Credentials.TryGetValue(CredentialType.Mobicontrol, out var foundCredential)
            || string.IsNullOrWhiteSpace(foundCredential.Secret))
        {
            // Never leaves the out value null. When there is no credential, a placeholder with
            // empty key and secret is returned.
            credential = foundCredential ?? new DataProviderCredential(CredentialType.Mobicontrol, string.Empty, string.Empty);
            return false;
        }

        credential = foundCredential;
        return true;
    }
}
