/*
 * Holds the token map and MobiControl client provider that derived token providers share, plus
 * helpers to insert, remove and refresh tokens. RefreshTokenAsync first checks the token, then
 * loads the connection and a public service client for the token's connection id. It sends a
 * refresh request built from the connection's client id, stored secret and the token's refresh
 * token. It returns new token data with both tokens encrypted by the caller's key. Every failure
 * is raised as an exception, which leaves the caller to decide whether to keep or drop the token.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using log4net;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Providers.Ado.Implementation.Providers.Ado;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models.TokenRequests;
using Dratavo.DorriRo.Framework.Session.Model;

namespace Dratavo.DorriRo.Framework.Session.Implementation.Providers.MobiControl;

/// <summary>
/// Token provider methods for PortalConnect tokens.
/// </summary>
internal class BaseMobiControlTokenProvider<TK>
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(BaseMobiControlTokenProvider<TK>));

    protected readonly IMobiControlClientProvider MobiControlPublicClientProvider;
    /// <summary>
    /// Derived classes choose the key type. AssumeRoleTokenProvider keys it by string token id.
    /// </summary>
    protected ConcurrentDictionary<TK, McToken> TokenMap;
    /// <summary>
    /// This is read from the provider on every access, not stored.
    /// </summary>
    public int DefaultConnectionId => MobiControlPublicClientProvider.GetDefaultConnectionId();

    /// <summary>
    /// Constructor.
    /// </summary>
    public BaseMobiControlTokenProvider(IMobiControlClientProvider mobiControlPublicClientProvider)
    {
        MobiControlPublicClientProvider = mobiControlPublicClientProvider;
        TokenMap = new ConcurrentDictionary<TK, McToken>();
    }

    /// <summary>
    /// Inserts a new entry or overwrites the existing one for the key, so the last write wins.
    /// </summary>
    protected void CacheToken(TK key, McToken token) => 
        TokenMap.AddOrUpdate(key, token, (i, t) => token);

    /// <summary>
    /// The removed value is discarded, and a missing key is a no-op.
    /// </summary>
    protected void ClearCachedToken(TK key) => TokenMap.TryRemove(key, out var _);

    protected async Task<McTokenData> RefreshTokenAsync(McToken mcToken, Guid sessionId, IEncryptionKey encryptionKey)
    {
        if (mcToken == null)
        {
            throw new ArgumentNullException(nameof(mcToken));
        }

        // A null or empty refresh token is logged and throws before any network call is made.
        if (string.IsNullOrEmpty(mcToken.RefreshToken))
        {
            Log.WarnFormat("MC token `{0}:{1}` doesn`t have the refresh token.", sessionId, mcToken.ConnectionId);
            throw new ArgumentNullException(nameof(mcToken));
        }

        var connection = await MobiControlPublicClientProvider.GetMConnection(mcToken.ConnectionId);
        var client = await MobiControlPublicClientProvider.GetMcPublicServiceClient(mcToken.ConnectionId, false);

        // Session and connection are set up front.
        var res = new McTokenData
        {
            SessionId = sessionId,
            McConnectionId = mcToken.ConnectionId
        };

        var req =
            new MobiControlTokenRefreshRequest(connection.ClientId, connection.StoreClientSecret,
                mcToken.RefreshToken);
        var response = await client.RequestToken(req);
        // A null response fails the renewal instead of returning a result with no token or expiry.
        if (response == null)
        {
            throw new InvalidOperationException($"MC token `{sessionId}:{mcToken.ConnectionId}` refresh returned no response.");
        }

        if (response != null)
        {
            // Only the access and refresh tokens are encrypted. The token type is stored as
            // received, and the grant type is carried over unchanged from the old token.
            res.AccessToken = encryptionKey.Encrypt(response.Token);
            res.RefreshToken = encryptionKey.Encrypt(response.RefreshToken);
            res.TokenType = response.TokenType;
            res.CreationTime = DateTime.UtcNow;
            res.GrantType = mcToken.GrantType;
            // For example, ExpiresInSeconds of 3600 with a creation time of 10:00:00 UTC gives an
            // expiry of 11:00:00 UTC.
            res.ExpirationTime = res.CreationTime.AddSeconds(response.ExpiresInSeconds);
        }

        return res;
    }
}
