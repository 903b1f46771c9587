namespace Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

/// <summary>
/// Discriminator for encrypted DataProviderCredential column values (EF JSON owned types).
/// </summary>
public enum CredentialType : short
{
    /// <summary>
    /// Values are explicit and act as a stored discriminator; existing numbers must not change.
    /// </summary>
    EgressBasicAuth = 1,
    EgressApiKey = 2,
    IngressBasicAuth = 3,
    IngressSigningKey = 4,
    IngressApiKey = 5,
    RefreshToken = 6,
}
