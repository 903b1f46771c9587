/*
 * Reads an Aruba provider's credentials from its Credentials dictionary: the User entry holds the
 * API client key and secret, and the Secret of the Token entry holds the OAuth refresh token.
 */
using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Exceptions;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Client;

internal static class DataProviderExtensions
{
    public static string GetArubaRefreshToken(this DataProvider dataProvider)
        => dataProvider.GetDataProviderCredentials(CredentialType.Token).Secret;

    public static DataProviderCredential GetArubaCredentials(this DataProvider dataProvider)
        => dataProvider.GetDataProviderCredentials(CredentialType.User);

    /// <summary>
    /// A missing entry throws Unauthorized instead of KeyNotFoundException, so absent credentials
    /// surface as an authentication failure.
    /// </summary>
    private static DataProviderCredential GetDataProviderCredentials(this DataProvider dataProvider, CredentialType credentialType)
    {
        if (!dataProvider.Credentials.TryGetValue(credentialType, out var result))
        {
            throw ArubaBusinessLogicException.Unauthorized();
        }

        return result;
    }
}
