/*
 * Keeps MobiControl tokens in a thread-safe in-memory map keyed by connection id, and renews them
 * through the public service client. Caching replaces any entry for the same connection, and
 * clearing by token or by id removes that same key. Refreshing looks up the connection's client
 * credentials and service client, exchanges the stored refresh token, and returns encrypted token
 * data without touching the cache.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using log4net;
using Dratavo.HelpDesk.Framework.Core.Cryptography;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models.TokenRequests;
using Dratavo.DorriRo.Framework.Providers.Ado.Implementation.Providers.Ado;
using Dratavo.DorriRo.Framework.Session.Model;

namespace Dratavo.DorriRo.Framework.Session.Implementation.Providers.MobiControl
{
    internal class BaseMobiControlTokenProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(BaseMobiControlTokenProvider));

        protected readonly IMobiControlClientProvider MobiControlPublicClientProvider;
        protected ConcurrentDictionary<int, McToken> TokenMap;

        public BaseMobiControlTokenProvider(IMobiControlClientProvider mobiControlPublicClientProvider)
        {
            MobiControlPublicClientProvider = mobiControlPublicClientProvider;
            TokenMap = new ConcurrentDictionary<int, McToken>();
        }

        protected void CacheToken(McToken token)
        {
            // The update delegate ignores the existing value, so the most recent call wins for a
            // connection id, even under concurrent writes.
            TokenMap.AddOrUpdate(token.ConnectionId, token, (i, t) => token);
        }

        protected void ClearCachedToken(McToken token)
        {
            // Removing a key that is not cached does nothing.
            TokenMap.TryRemove(token.ConnectionId, out _);
        }

        protected void ClearCachedToken(int connectionId)
        {
            TokenMap.TryRemove(connectionId, out _);
        }

        protected async Task<McTokenData> RefreshTokenAsync(McToken mcToken, Guid sessionId, IEncryptionKey encryptionKey)
        {
            if (mcToken == null)
                throw new ArgumentNullException(nameof(mcToken));

            // A missing or empty refresh token cannot be exchanged, so it is logged with the
            // session and connection ids before throwing.
            if (string.IsNullOrEmpty(mcToken.RefreshToken))
            {
                Log.WarnFormat("MC token `{0}:{1}` doesn`t have the refresh token.", sessionId, mcToken.ConnectionId);
                throw new ArgumentNullException(nameof(mcToken));
            }

            var connection = await MobiControlPublicClientProvider.GetMConnection(mcToken.ConnectionId);
            var mcClient = await MobiControlPublicClientProvider.GetMcPublicServiceClient(mcToken.ConnectionId, false);

            var result = new McTokenData
            {
                SessionId = sessionId,
                McConnectionId = mcToken.ConnectionId
            };

            var refreshTokenRequest = new MobiControlTokenRefreshRequest(connection.ClientId, connection.StoreClientSecret, mcToken.RefreshToken);
            var tokenModel = await mcClient.RequestToken(refreshTokenRequest);

            // When the service returns no token, the result carries only the session and
            // connection ids, and the other fields keep their defaults.
            if (tokenModel != null)
            {
                // Both tokens are encrypted with the caller's key, while the token type and the
                // grant type (taken from the old token) stay plain.
                result.AccessToken = encryptionKey.Encrypt(tokenModel.Token);
                result.RefreshToken = encryptionKey.Encrypt(tokenModel.RefreshToken);
                result.TokenType = tokenModel.TokenType;
                result.CreationTime = DateTime.UtcNow;
                result.GrantType = mcToken.GrantType;
                // For example, a token created at 10:00:00 UTC with ExpiresInSeconds 3600 expires
                // at 11:00:00 UTC.
                result.ExpirationTime = result.CreationTime.AddSeconds(tokenModel.ExpiresInSeconds);
            }

            return result;
        }
    }
}
