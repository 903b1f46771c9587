namespace Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;

/// <summary>
/// Represents a credential for a data provider.
/// </summary>
/// <param name="CredentialType">The credential type.</param>
/// <param name="Key">The key.</param>
/// <param name="Secret">The secret.</param>
public record DataProviderCredential(CredentialType CredentialType, string Key, string Secret) : BaseModel
{
    /// <summary>
    /// Gets a null object.
    /// </summary>
    public static DataProviderCredential None { get; } = new DataProviderCredential(CredentialType.None, string.Empty, null!);

    /// <summary>
    /// Checks if supplied username and password matches the credential.
    /// </summary>
    /// <param name="credentialType">The credential type.</param>
    /// <param name="userName">The username.</param>
    /// <param name="password">The password.</param>
    /// <returns>
    ///   <c>true</c> if credential is valid; otherwise, <c>false</c>.
    /// </returns>
    public bool IsValid(CredentialType credentialType, string userName, string password)
    {
        // The None singleton never matches any input, even an empty key and secret. A null user
        // name or password is compared as an empty string, and both comparisons are ordinal, so
        // case matters.
        return !ReferenceEquals(this, None) && credentialType == this.CredentialType &&
               string.Equals(userName ?? string.Empty, Key, StringComparison.Ordinal) &&
               string.Equals(password ?? string.Empty, Secret, StringComparison.Ordinal);
    }
}
