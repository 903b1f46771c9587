/*
 * Keeps MobiControl tokens in memory under their token ids and renews them in batches. The map is
 * filled from the constructor's tokens and changed through add and remove. Renewal starts every
 * token's refresh at once through the base class's RefreshTokenAsync. Each refreshed token is
 * cached under its own id, and each token that fails is dropped from the map and returned to the
 * caller. Lookups and edits finish at once on the concurrent map and are handed back as completed
 * tasks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.Session.Implementation.Converters;
using Dratavo.DorriRo.Framework.Session.Model;

namespace Dratavo.DorriRo.Framework.Session.Implementation.Providers.MobiControl;

/// <summary>
/// Token provider methods for PortalConnect tokens using pre-rendered download tokens.
/// </summary>
internal class AssumeRoleTokenProvider: BaseMobiControlTokenProvider<string>
{
    private static readonly ILog _log = LogManager.GetLogger(typeof(PrefetchedMobiControlTokenProvider));
    private readonly IEncryptionKey _encryptionKey;

    /// <summary>
    /// Returns the same map the base class writes to, so callers see later adds, removals and
    /// renewals.
    /// </summary>
    public IReadOnlyDictionary<string, McToken> Tokens => TokenMap;

    /// <summary>
    /// Constructor.
    /// </summary>
    public AssumeRoleTokenProvider(IEnumerable<McToken> tokens, IMobiControlClientProvider mobiControlPublicClientProvider, IEncryptionKey encryptionKey)
        :base(mobiControlPublicClientProvider)
    {
        _encryptionKey = encryptionKey;

        // Tokens sharing an id overwrite one another, so the last one in the sequence is the one
        // kept.
        foreach (var token in tokens)
        {
            CacheToken(token.TokenId, token);
        }
    }

    /// <summary>
    /// Adds a pre-rendered token.
    /// </summary>
    public Task AddToken(string tokenId, McToken token)
    {
        // The given id is the key, even if it differs from token.TokenId.
        CacheToken(tokenId, token);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Gets the pre-rendered token.
    /// </summary>
    /// <param name="tokenId"></param>
    public Task<McToken> GetToken(string tokenId)
    {
        // An unknown id gives a null result rather than an exception.
        return Task.FromResult(Tokens.TryGetValue(tokenId, out var token) ? token : null);
    }

    /// <summary>
    /// Removes a pre-rendered token.
    /// </summary>
    public Task RemoveToken(string tokenId)
    {
        // Removing an id that is not present does nothing.
        ClearCachedToken(tokenId);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Renews the given tokens and removes those that fail to renew; returns the removed tokens.
    /// </summary>
    public async Task<IEnumerable<McToken>> RenewOrRemoveTokens(Guid sessionId, IEnumerable<McToken> tokensToRenew) =>
        (await Task.WhenAll(tokensToRenew.Select(async tokenToRenew =>
        {
            // The try and catch wrap each token separately, so one failed refresh does not stop
            // the others in the batch.
            try
            {
                _log.InfoFormat("Renewing password-grant token for session {0} and connection {1}",
                    sessionId, tokenToRenew.ConnectionId);

                var refreshedTokenData = await RefreshTokenAsync(tokenToRenew, sessionId, _encryptionKey);

                var refreshedToken = refreshedTokenData.ToModel(_encryptionKey);

                // If the refreshed token's id differs from the old one, the entry under the old id
                // is left in place.
                CacheToken(refreshedToken.TokenId, refreshedToken);
                // Null marks success here and is filtered out after all the tasks finish.
                return null;
            }
            catch (Exception)
            {
                _log.ErrorFormat("Removing failed to renew MobiControl token for connection id {0}",
                    tokenToRenew.ConnectionId);
                // This catches any exception, including a missing refresh token or an empty
                // response. The token is removed and returned in the result.
                ClearCachedToken(tokenToRenew.TokenId);
                return tokenToRenew;
            }
        })))
        .Where(token => token != null);
}
