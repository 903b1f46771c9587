/*
 * Holds a fixed set of MobiControl tokens supplied at construction, keyed by connection id, and
 * serves lookups straight from that cache without fetching or exchanging anything. Renewal treats
 * every token alike: each one is refreshed through the base class and cached again. Any token that
 * fails to refresh is removed from the cache and reported back to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Dratavo.Utilities.Extensions;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.Providers.Ado.Implementation.Providers.Ado;

using Dratavo.DorriRo.Framework.Session.Implementation.Converters;
using Dratavo.DorriRo.Framework.Session.Model;

namespace Dratavo.DorriRo.Framework.Session.Implementation.Providers.MobiControl;

internal class PrefetchedMobiControlTokenProvider : BaseMobiControlTokenProvider<int>, IMobiControlTokenProvider
{

    private static readonly ILog Logger = LogManager.GetLogger(typeof(PrefetchedMobiControlTokenProvider));

    #region fields
    private readonly int _defaultMcConnectionId;
    private readonly IEncryptionKey _key;

    #endregion

    #region properties
    public IReadOnlyDictionary<int, McToken> Tokens => TokenMap.AsReadOnly();

    public McToken? PrimaryToken
    {
        get
        {
            if (!TokenMap.TryGetValue(_defaultMcConnectionId, out McToken token))
            {
                return null;
            }

            return token;
        }
    }

    #endregion



    #region ctor
    public PrefetchedMobiControlTokenProvider(IEnumerable<McToken> tokens,
        int defaulMcConnectionId,
        IMobiControlClientProvider mobiControlPublicClientProvider,
        IEncryptionKey encryptionKey)
        : base(mobiControlPublicClientProvider)
    {
        _key = encryptionKey;
        // The default connection id only selects PrimaryToken, which is whichever supplied token
        // carries that connection id.
        _defaultMcConnectionId = defaulMcConnectionId;
        foreach(McToken token in tokens)
        {
            CacheToken(token.ConnectionId, token);
        }
    }

    #endregion

    #region methods
    public Task<IReadOnlyDictionary<int, McToken>> GetAllTokens()
    {
        // Returns the read-only view of the cache with no expiry filtering, so expired tokens are
        // included.
        return Task.FromResult(Tokens);
    }

    public Task<McToken?> GetToken(int mcConnectionId)
    {
        // No expiry check and no fallback: an absent connection yields null, and an expired token
        // is returned as is.
        TokenMap.TryGetValue(mcConnectionId, out McToken token);
        return Task.FromResult(token);
    }

    /// <summary>
    /// Every supplied token is refreshed concurrently, regardless of its connection or expiry. The
    /// result lists only the tokens that could not be refreshed and were dropped from the cache.
    /// </summary>
    public async Task<IEnumerable<McToken>>RenewOrRemoveTokens(Guid sessionId, IEnumerable<McToken> tokensToRenew)
    {
        IEnumerable<Task<McToken?>> cachedTokenTasks = tokensToRenew.Select(async (tokenToRenew) =>
        {
            try
            {
                Logger.InfoFormat("Renewing password-grant token for session {0} and connection {1}", sessionId, tokenToRenew.ConnectionId);
                McTokenData renewedTokenData = await RefreshTokenAsync(tokenToRenew, sessionId, _key);
                McToken renewedToken = renewedTokenData.ToModel(_key);

                // cache tokens
                CacheToken(renewedToken.ConnectionId, renewedToken);

                return null; // renewed successfully
            }
            catch (Exception)
            {
                // Any exception from the refresh or the conversion removes that connection's
                // entry, so later GetToken calls for it return null.
                Logger.ErrorFormat("Removing failed to renew MobiControl token for connection id {0}", tokenToRenew.ConnectionId);
                ClearCachedToken(tokenToRenew.ConnectionId);
                return tokenToRenew;
            }
        });

        return (await Task.WhenAll(cachedTokenTasks)).Where(token => token != null);
    }

    #endregion

}
