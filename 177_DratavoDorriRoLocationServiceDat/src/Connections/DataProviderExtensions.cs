/*
 * Helpers that read a data provider's streaming credential, returning its secret as a token and
 * the host taken from its key parsed as a URI.
 */
using System.Globalization;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.Connections;

internal static class DataProviderExtensions
{
    public static string? GetToken(this DataProvider dataProvider) => dataProvider.GetStreamingCredential()?.Secret;

    public static DataProviderCredential? GetStreamingCredential(this DataProvider dataProvider)
        => dataProvider.Credentials.TryGetValue(CredentialType.Streaming, out var credential) ? credential : null;

    /// <summary>
    /// Returns the URI authority lowercased, so a key naming host Controller on port 8443 yields
    /// controller:8443. A missing credential or any parse failure is logged as a warning and yields
    /// an empty string instead of throwing.
    /// </summary>
    public static string GetHost(this DataProvider dataProvider, ILogger logger)
    {
        try
        {
            var credential = dataProvider.GetStreamingCredential();
            if (credential != null)
            {
                var url = new Uri(credential.Key);
                return url.Authority.ToLower(CultureInfo.InvariantCulture);
            }

            logger.LogWarning("No streaming credentials for data provider {DataProviderId}", dataProvider.Id);
        }
        catch (Exception e)
        {
            logger.LogWarning(e, "Invalid streaming uri configured for data provider {DataProviderId}", dataProvider.Id);
        }

        return string.Empty;
    }
}
