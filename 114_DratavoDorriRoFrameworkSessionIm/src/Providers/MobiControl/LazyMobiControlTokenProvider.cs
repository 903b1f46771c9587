/*
 * Keeps a per-connection cache of MobiControl tokens that starts with one primary token and adds
 * tokens for other connections only when they are asked for. It gets those tokens by exchanging
 * the primary access token at that connection's authorization server. GetToken returns a cached
 * token while it is unexpired; otherwise it runs the exchange under a single-slot semaphore and
 * checks the cache again once inside it. GetAllTokens runs that path for every token-exchange
 * connection that has no live token. RenewOrRemoveTokens refreshes only the primary token and
 * drops expired secondary ones, which are never refreshed. All cache reads and writes go through
 * the base class's TokenMap, CacheToken and ClearCachedToken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Dratavo.Utilities.Extensions;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Cryptography;

using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models.TokenRequests;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Providers.Ado.Implementation.Providers.Ado;

using Dratavo.DorriRo.Framework.Session.Implementation.Converters;
using Dratavo.DorriRo.Framework.Session.Model;

namespace Dratavo.DorriRo.Framework.Session.Implementation.Providers.MobiControl;

internal class LazyMobiControlTokenProvider : BaseMobiControlTokenProvider<int>, IMobiControlTokenProvider
{

    private static readonly ILog Logger = LogManager.GetLogger(typeof(LazyMobiControlTokenProvider));

    #region fields
    private readonly int _defaultMcConnectionId;
    /// <summary>
    /// Initial and maximum count of one, so only one GetToken caller at a time can re-check the
    /// cache and run an exchange on this instance.
    /// </summary>
    private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
    private readonly IEncryptionKey _key;

    #endregion

    #region properties

    public IReadOnlyDictionary<int, McToken> Tokens => TokenMap.AsReadOnly();

    /// <summary>
    /// The constructor caches the primary token under its own ConnectionId, so this finds it only
    /// when that id equals the default connection id; it becomes null once that entry is cleared,
    /// for example after a failed primary renewal.
    /// </summary>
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

    public LazyMobiControlTokenProvider(
        McToken primaryInstanceToken,
        int defaulMcConnectionId,
        IMobiControlClientProvider mobiControlPublicClientProvider,
        IEncryptionKey encryptionKey)
        : base(mobiControlPublicClientProvider)
    {
        _defaultMcConnectionId = defaulMcConnectionId;
        _key = encryptionKey;
        CacheToken(primaryInstanceToken.ConnectionId, primaryInstanceToken);
    }

    #endregion

    #region methods

    public async Task<IReadOnlyDictionary<int, McToken>> GetAllTokens()
    {
        // Only token-exchange connections are candidates for on-demand tokens;
        // InitializeSecondaryMcToken stamps the same grant type string on the tokens it creates.
        IEnumerable<McConnectionModel> dratavoDorriroGrantTypeMcConnections = (await MobiControlPublicClientProvider.GetAllMConnections()).Where(connection => connection.GrantType == "dratavo_dorriro_token_exchange");

        // record all non-expired tokens available on the cache
        McToken[] nonExpiredTokens = Tokens.Values.Where(token => token.IssueTime + token.ExpiresIn > DateTime.UtcNow).ToArray();
        List<int> nonExpiredTokenConnectionIds = nonExpiredTokens.Select(token => token.ConnectionId).ToList();

        // determine all configured MC Connection - dratavo_dorriro_token_exchange grant configurations that dont have a cached token yet
        IEnumerable<Task<McToken?>> prefetchedTokenTasks = dratavoDorriroGrantTypeMcConnections
            .Where(connection => !nonExpiredTokenConnectionIds.Contains(connection.Id))
            .Select(connection => GetToken(connection.Id));

        // The Where/Select query is lazy, so the GetToken calls start only when Task.WhenAll
        // enumerates it. They start concurrently, but the semaphore makes their exchanges run one
        // after another, and each call yields null instead of throwing when it fails.
        McToken?[] secondaryMcTokens = await Task.WhenAll(prefetchedTokenTasks);

        // Null results from failed exchanges are dropped, so the map holds the live cached tokens
        // (the primary too, if unexpired) plus the newly exchanged ones; ToDictionary throws if
        // two tokens share a connection id.
        return nonExpiredTokens.Concat(secondaryMcTokens.Where(token => token != null))
            .ToDictionary(t => t!.ConnectionId, t =>t);
    }

    /// <summary>
    /// Returns the cached token for the connection while it is unexpired, otherwise obtains and
    /// caches a new one by token exchange; any failure, including having no primary token, comes
    /// back as null rather than an exception.
    /// </summary>
    public async Task<McToken?> GetToken(int mcConnectionId)
    {
        Tokens.TryGetValue(mcConnectionId, out McToken? secondaryToken);
        // A token counts as expired once IssueTime plus ExpiresIn is before now: issued at 10:00
        // with a 3600-second lifetime, it is reused at 10:59 and replaced at 11:01.
        if (secondaryToken == null || (secondaryToken != null && (secondaryToken.IssueTime + secondaryToken.ExpiresIn) < DateTime.UtcNow))
        {
            secondaryToken = null;
            try
            {
                Logger.InfoFormat("Acquiring secondary MC token via token exchange for connection: {0}", mcConnectionId);
                await _semaphoreSlim.WaitAsync();

                // Checking again after acquiring the semaphore matters because a concurrent caller
                // may already have exchanged and cached a token for this connection while this one
                // waited, and repeating the exchange would be redundant.
                Tokens.TryGetValue(mcConnectionId, out secondaryToken);
                if (secondaryToken == null || (secondaryToken != null && (secondaryToken.IssueTime + secondaryToken.ExpiresIn) < DateTime.UtcNow))
                {
                    // get secondary token
                    secondaryToken = await InitializeSecondaryMcToken(PrimaryToken, mcConnectionId);

                    // cache secondary token
                    CacheToken(secondaryToken.ConnectionId, secondaryToken);
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("Failed to acquire secondary MC token via token exchange {0}", ex);

                // invalidate existing token behind the scenes
                if (secondaryToken != null)
                {
                    ClearCachedToken(secondaryToken.ConnectionId);
                }

                // Callers see a failed exchange only as a null result.
                secondaryToken = null;
            }
            finally
            {
                // Runs on every path, including after an exception, so callers waiting on the
                // semaphore are not blocked.
                _semaphoreSlim.Release();
            }
        }
        else
        {
            Logger.InfoFormat("Returning secondary MC token for connection: {0}", mcConnectionId);
        }

        return secondaryToken;
    }

    /// <summary>
    /// Returns the tokens that were removed rather than renewed: the primary token if its refresh
    /// fails, and any secondary token that has expired. Each input token gets its own task, and the
    /// tasks run concurrently.
    /// </summary>
    public async Task<IEnumerable<McToken>> RenewOrRemoveTokens(Guid sessionId, IEnumerable<McToken> tokensToRenew)
    {
        IEnumerable<Task<McToken>> cachedTokenTasks = tokensToRenew.Select(async (tokenToRenew) =>
        {
            if (tokenToRenew.ConnectionId == _defaultMcConnectionId) // primary connection
            {
                McToken? renewedToken = null;
                try
                {
                    Logger.VerboseFormat("Handling code-grant token for session {0} and connection {1}", sessionId, tokenToRenew.ConnectionId);
                    // The refresh goes through the base class. The result is converted with the
                    // same encryption key before it replaces the cached entry for that connection.
                    McTokenData renewedTokenData = await RefreshTokenAsync(tokenToRenew, sessionId, _key);
                    renewedToken = renewedTokenData.ToModel(_key);

                    // cache tokens
                    CacheToken(renewedToken.ConnectionId, renewedToken);
                }
                catch (Exception)
                {
                    Logger.ErrorFormat("Failed to renew primary MobiControl token for session {0}",sessionId);
                    // Clearing the primary entry makes PrimaryToken null, so every later secondary
                    // exchange throws inside InitializeSecondaryMcToken and GetToken returns null
                    // until a primary token is cached again.
                    ClearCachedToken(tokenToRenew.ConnectionId);
                }

                return renewedToken == null ? tokenToRenew : null; // if renewed successully, return null
            }

            // secondary connections token IS NOT password grant, cant be renewed (exchange takes place later when needed), just remove it
            if (tokenToRenew.IssueTime + tokenToRenew.ExpiresIn < DateTime.UtcNow)
            {
                Logger.VerboseFormat("Removing token for session {0} and connection {1}", sessionId, tokenToRenew.ConnectionId);
                ClearCachedToken(tokenToRenew.ConnectionId);
                return tokenToRenew;
            }

            // An unexpired secondary token stays cached and is not reported.
            return null;
        });

        // The null entries, for renewed tokens and still-valid secondary tokens, are filtered out
        // of the completed array.
        return (await Task.WhenAll(cachedTokenTasks)).Where(token => token != null);
    }

    /// <summary>
    /// Exchanges the primary access token for a token valid at the given connection's authorization
    /// server. Throws if there is no primary token, and returns null if the token request returns
    /// nothing.
    /// </summary>
    private async Task<McToken?> InitializeSecondaryMcToken(McToken? primaryToken, int secondaryMobiControlConnectionId)
    {
        McToken? secondaryToken = null;

        Logger.TraceBegin();
        if (primaryToken == null)
        {
            Logger.ErrorFormat("Secondary MC token token exchange failed: no primary MC token");
            throw new ArgumentNullException(nameof(primaryToken));
        }

        Logger.InfoFormat("Executing secondary MC token via token exchange for connection: {0}", secondaryMobiControlConnectionId);

        McConnectionModel primaryConnection = await MobiControlPublicClientProvider.GetMConnection(primaryToken.ConnectionId);
        // The client id and stored client secret placed in the request both come from the primary
        // connection's model.
        McConnectionModel secondaryConnection = primaryConnection;

        // retrieve URL of secondary auth server
        var mcPublicServiceClient = await MobiControlPublicClientProvider.GetMcPublicServiceClient(primaryToken.ConnectionId);
        // The primary connection's client sends the request, while the secondary connection's
        // client supplies only the target token URL.
        var secondaryMcPublicServiceClient = await MobiControlPublicClientProvider.GetMcPublicServiceClient(secondaryMobiControlConnectionId);

        Uri secondaryAuthenticationServerUrl = secondaryMcPublicServiceClient.GetAuthorizationServerTokenUrl();

        // build token exchange request
        var tokenExchangeRequest = new MobiControlTokenExchangeRequest(
            secondaryConnection.ClientId,
            secondaryConnection.StoreClientSecret,
            primaryToken.AccessToken,
            secondaryAuthenticationServerUrl.ToString(),
            "dratavo_one_api_provider",
            "DorriRoTorreRelUser",
            "urn:ietf:params:oauth:token-type:access_token"
            );

        // exchange primary for secondary token
        var token = await mcPublicServiceClient.RequestToken(tokenExchangeRequest);

        Logger.InfoFormat("Secondary MC token token exchange for connection succeeded: {0}", secondaryMobiControlConnectionId);

        if (token != null)
        {
            // The issue time is set to now and the lifetime to ExpiresInSeconds, so 3600 gives one
            // hour before GetToken exchanges again. The grant type string matches the filter used
            // by GetAllTokens.
            secondaryToken = new McToken(secondaryMobiControlConnectionId, null, token.Token, token.RefreshToken, DateTime.UtcNow, TimeSpan.FromSeconds(token.ExpiresInSeconds), "dratavo_dorriro_token_exchange");
        }

        Logger.TraceEnd();

        return secondaryToken;
    }

    #endregion
}
