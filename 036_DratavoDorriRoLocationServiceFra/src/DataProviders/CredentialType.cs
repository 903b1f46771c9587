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
    ClientSecret = 7,
    Location = 8,
    EngineToken = 9,
    Secret = 10,
    Firehose = 11,
    UrlAddress = 12,
    Organization = 13,
    Streaming = 14,
    Ingress = 15,
    EgressIngress = 16,

    /// <summary>
    /// NOT an actual credential (the null credential).
    /// </summary>
    None = 0,

    // Names the adapters use for the members above.
    User = EgressBasicAuth,
    ApiKey = EgressApiKey,
    Basic_Auth = IngressBasicAuth,
    Mobicontrol = IngressBasicAuth,
    Signed = IngressSigningKey,
    Juniper = IngressBasicAuth,
    Token = RefreshToken,
    CiscoFirehoseWebhook = ClientSecret,
}
