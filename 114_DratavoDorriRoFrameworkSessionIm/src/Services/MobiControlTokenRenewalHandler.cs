/*
 * Renews MobiControl tokens that are close to expiry for the current host and returns how long to
 * wait before the next pass. Tokens due before now plus the grace interval are fetched from the
 * store and grouped by session. Each group is converted with the encryption key and handed to the
 * session loaded through the internal session service, which is then saved back. Tokens returned
 * by the session's renewal, and all tokens of sessions that cannot be loaded as DorriRoSession,
 * are deleted in one batch. Any exception is logged and the grace interval is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Providers.Ado.Implementation.Providers.Ado;
using Dratavo.DorriRo.Framework.Session.Implementation.Converters;
using Dratavo.DorriRo.Framework.Session.Implementation.Model;
using Dratavo.DorriRo.Framework.Session.Implementation.Providers;
using Dratavo.DorriRo.Framework.Session.Model;

namespace Dratavo.DorriRo.Framework.Session.Implementation.Services;

internal class MobiControlTokenRenewalHandler
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(MobiControlTokenRenewalHandler));
    private readonly IReadOnlyHostProvider _hostProvider;
    private readonly ISessionDataProvider _sessionDataProvider;
    private readonly IEncryptionKey _encryptionKey;
    private readonly IInternalSessionService _sessionService;
    private readonly IDateTimeProvider dateTimeProvider;

    // Grace interval: tokens expiring within this time interval are renewed
    private readonly TimeSpan _mcTokenGraceInterval;

    public MobiControlTokenRenewalHandler(
        IReadOnlyHostProvider hostProvider,
        ISessionDataProvider sessionDataProvider,
        IEncryptionKey encryptionKey,
        IInternalSessionService sessionService,
        IDateTimeProvider dateTimeProvider,
        TimeSpan mcTokenGraceInterval)
    {
        this._hostProvider = hostProvider;
        this._sessionDataProvider = sessionDataProvider;
        this._mcTokenGraceInterval = mcTokenGraceInterval;
        this._sessionService = sessionService;
        this.dateTimeProvider = dateTimeProvider;
        this._encryptionKey = encryptionKey;
    }

    public async Task<TimeSpan> ProcessMobiControlTokenRenewals()
    {
        try
        {
            // timeNow holds the cutoff rather than the current time. With a 5-minute grace at
            // 10:00, tokens are requested for expiration before 10:05.
            var timeNow = dateTimeProvider.UtcNow + this._mcTokenGraceInterval;
            var hostId = _hostProvider.CurrentHost.HostId;
            Log.VerboseFormat("Processing MobiControl token renewals for expiration before {0}", timeNow);
            var mcTokensToRenew = (await _sessionDataProvider.GetMcTokensToRenew(timeNow, hostId)).ToList();
            Log.VerboseFormat("Found {0} MobiControl tokens to renew", mcTokensToRenew.Count);
            var bySessionId = mcTokensToRenew.GroupBy(token => token.SessionId);
            var tokensToDelete = new List<(Guid sessionId, McToken mcToken)>();
            foreach (var sessionTokensToRenew in bySessionId)
            {
                var sessionId = sessionTokensToRenew.Key;
                var session = await _sessionService.GetSessionById(sessionId);
                // Tokens of sessions that can't be loaded as DorriRoSession are not renewed. All of
                // them are queued for deletion instead.
                if (session is DorriRoSession dorriRoSession)
                {
                    Log.VerboseFormat("Updating MobiControl tokens for session {0}, user id {1}", session.Id,
                        session.UserId);
                    var updatedMcTokens = await dorriRoSession.RenewOrRemoveTokens(
                        sessionTokensToRenew.Select(d => d.ToModel(this._encryptionKey)).ToList());
                    // Every token RenewOrRemoveTokens returns is paired with this session's ID and
                    // queued. Nothing is deleted until all sessions have been processed.
                    tokensToDelete.AddRange(updatedMcTokens.Select(token => (sessionId, token)));
                    await _sessionService.AddOrUpdateSession(session);
                    Log.VerboseFormat("Session {0} is updated for user {1}", session.Id, session.UserId);
                }
                else
                {
                    var removedMcTokens = sessionTokensToRenew.Select(d => d.ToModel(this._encryptionKey));
                    tokensToDelete.AddRange(removedMcTokens.Select(token => (sessionId, token)));

                    Log.VerboseFormat("Failed to find DorriRo {0} to update MobiControl tokens",
                        sessionId);
                }
            }

            if (tokensToDelete.Count > 0)
            {
                // Deletion is keyed only by session ID and connection ID, runs as one batch
                // covering all sessions, and is skipped when nothing is queued.
                await _sessionDataProvider.DeleteMcTokensAsync(tokensToDelete
                    .Select(entry => Tuple.Create(entry.Item1, entry.Item2.ConnectionId)));
            }

            // Among the tokens the store returns, the one with the shortest lifetime (expiration
            // minus creation) is picked, and its expiration time sets the wait.
            var tokenWithEarliestExpirationTime =
                (await _sessionDataProvider.GetEarliestToExpireMcTokens(hostId)).OrderBy(token =>
                        token.ExpirationTime - token.CreationTime)
                    .FirstOrDefault();
            if (tokenWithEarliestExpirationTime != null)
            {
                // The wait is the token's expiration minus the grace interval, capped at one grace
                // interval. With a 5-minute grace at 10:00: an expiry of 10:20 gives min(10:15,
                // 10:05) - 10:00 = 5 min, 10:08 gives 3 min, and 10:03 gives -2 min, which falls
                // through to the full grace interval.
                var timeToWait = Min(tokenWithEarliestExpirationTime.ExpirationTime - this._mcTokenGraceInterval,
                    dateTimeProvider.UtcNow + this._mcTokenGraceInterval) - dateTimeProvider.UtcNow;
                if (timeToWait > TimeSpan.Zero)
                {
                    Log.VerboseFormat("Waiting for {0} to renew tokens", timeToWait);
                    return timeToWait;
                }

                Log.VerboseFormat("Waiting for {0} to renew tokens", timeToWait);
                return _mcTokenGraceInterval;
            }

            Log.VerboseFormat("Waiting for {0} to renew tokens", _mcTokenGraceInterval);
            return _mcTokenGraceInterval;
        }
        catch (Exception e)
        {
            Log.Error("Failed to process MobiControl token renewals ", e);
            Log.VerboseFormat("Waiting for {0} to renew tokens", this._mcTokenGraceInterval);
            return _mcTokenGraceInterval;
        }
    }

    /// <summary>
    /// Uses the default comparer for T and returns y when the two values compare equal.
    /// </summary>
    private static T Min<T>(T x, T y)
    {
        return Comparer<T>.Default.Compare(x, y) < 0 ? x : y;
    }
}
