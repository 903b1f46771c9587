/*
 * Builds MobiControl token providers from a session's stored tokens and looks up a host's grant
 * type from client records. CreateProvider finds the default connection's token and takes its
 * grant type, falling back to the default connection's configuration when the token has none. It
 * then asks the integration handler whether integration is enabled. With integration on and a code
 * grant it returns a lazy provider holding only the default token; otherwise it returns a
 * prefetched provider holding every token. The encryption key and client provider given at
 * construction are passed to each provider it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.DataAccess;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Session.Implementation.Providers.MobiControl;
using Dratavo.DorriRo.Framework.Session.Model;
using Dratavo.DorriRo.Framework.TorreRel;

namespace Dratavo.DorriRo.Framework.Session.Implementation.Services;

internal class MobiControlTokenProviderFactory : IMobiControlTokenProviderFactory
{
    private readonly IMobiControlClientProvider _mobiControlPublicClientProvider;
    private readonly ITorreRelConfigurationHandler _torreRelIntegrationHandler;
    private readonly IClientsDataProvider _clientsDataProvider;
    private readonly IEncryptionKey _encryptionKey;

    public MobiControlTokenProviderFactory(
        ITorreRelConfigurationHandler torreRelIntegrationHandler,
        IMobiControlClientProvider mobiControlPublicClientProvider,
        IClientsDataProvider clientsDataProvider,
        IEncryptionKey encryptionKey)
    {
        _encryptionKey = encryptionKey ?? throw new ArgumentNullException(nameof(encryptionKey));
        _mobiControlPublicClientProvider = mobiControlPublicClientProvider ??
                                           throw new ArgumentNullException(
                                               nameof(mobiControlPublicClientProvider));
        _clientsDataProvider = clientsDataProvider ?? throw new ArgumentNullException(nameof(clientsDataProvider));
        _torreRelIntegrationHandler = torreRelIntegrationHandler ?? throw new ArgumentNullException(
            nameof(torreRelIntegrationHandler));
    }

    public async Task<IMobiControlTokenProvider> CreateProvider(IReadOnlyCollection<McToken> mcTokens)
    {
        if (mcTokens == null)
        {
            throw new ArgumentNullException(nameof(mcTokens));
        }

        // Null and empty collections are rejected up front. A non-empty collection with no token
        // for the default connection still fails, because First on the lines below throws
        // InvalidOperationException.
        if (mcTokens.Count() == 0)
        {
            throw new ArgumentException(
                "CreateProvider mcTokens must carry at least one token from primary MC instance");
        }

        var defaultConnectionId = _mobiControlPublicClientProvider.GetDefaultConnectionId();
        var defaultMcGrantType = mcTokens.First(token => token.ConnectionId == defaultConnectionId).GrantType;

        if (string.IsNullOrEmpty(defaultMcGrantType))
        {
            // A null or empty grant type on the stored token is replaced by the grant type of the
            // connection model returned for a null argument.
            McConnectionModel defaultConnectionModel =
                await _mobiControlPublicClientProvider.GetMConnection(null);

            defaultMcGrantType = defaultConnectionModel.GrantType;
        }

        bool isDratavoIntegrationEnabled = await _torreRelIntegrationHandler.IsIntegrationEnabled();

        // Letting MC refresh its corresponding access token
        IEnumerable<McToken> newMcTokens = mcTokens.Select(entry =>
        {
            var mcConnectionId = entry.ConnectionId;
            var mcAccessToken = entry.AccessToken;
            var mcRefreshToken = entry.RefreshToken;
            var grantType = entry.GrantType;

            // Each rebuilt token keeps its connection, tokens, expiry span and grant type, gets a
            // null token ID and takes DateTime.UtcNow as its creation time rather than the
            // injected clock. Select is deferred, so that time is read when a provider enumerates
            // the sequence, and each enumeration creates fresh McToken objects.
            return new McToken(mcConnectionId, null, mcAccessToken, mcRefreshToken, DateTime.UtcNow,
                entry.ExpiresIn, grantType);
        });

        // The lazy provider receives only the default connection's token. Any other case gets the
        // prefetched provider with every token.
        if (isDratavoIntegrationEnabled && defaultMcGrantType.Equals("code", StringComparison.InvariantCultureIgnoreCase))
        {
            return new LazyMobiControlTokenProvider(
                newMcTokens.First(token => token.ConnectionId == defaultConnectionId), defaultConnectionId,
                _mobiControlPublicClientProvider, _encryptionKey);
        }

        return new PrefetchedMobiControlTokenProvider(newMcTokens, defaultConnectionId,
            _mobiControlPublicClientProvider, _encryptionKey);
    }

    /// <summary>
    /// Creates a MobiControl token provider that uses assume-role flow instead of using refresh_token.
    /// </summary>
    public AssumeRoleTokenProvider CreateRoleBasedProvider(IReadOnlyCollection<McToken> mcTokens)
        => new(mcTokens, _mobiControlPublicClientProvider, _encryptionKey);

    public async Task<string> GetGrantTypeByHostName(string hostName)
    {
        string result = string.Empty;

        if (string.IsNullOrEmpty(hostName))
        {
            return result;
        }

        IEnumerable<global::Dratavo.DorriRo.Framework.DataAccess.Model.ClientsData> allHosts = await _clientsDataProvider.GetAllAsync();

        foreach (var allHost in allHosts)
        {
            // The match is a case-insensitive substring test of the host name against each
            // client's DomainName, and the first client in GetAllAsync order wins. For example, a
            // host name ending in a client's domain matches that client. No match, or a null or
            // empty host name, gives an empty string.
            if (hostName.Contains(allHost.DomainName, StringComparison.OrdinalIgnoreCase))
            {
                return allHost.GrantType;
            }
        }

        return result;
    }
}
