/*
 * Removes expired sessions from a shared in-memory cache and from the data store for the current
 * host, then works out how long to wait before the next check. The cache pass runs first, and the
 * store call removes its own expired rows and returns the earliest remaining expiration. The wait
 * comes from the earlier of that time and the earliest cached expiration. When neither exists, or
 * when any step throws, it falls back to the configured cleanup interval.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Session.Implementation.Model;
using Dratavo.DorriRo.Framework.Session.Implementation.Providers;

namespace Dratavo.DorriRo.Framework.Session.Implementation.Services;

internal class ExpiredSessionHandler
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(ExpiredSessionHandler));
    private readonly ISessionDataProvider _sessionDataProvider;
    private readonly IReadOnlyHostProvider _hostProvider;
    /// <summary>
    /// The caller passes this dictionary in, so removals made here are seen by any code holding the
    /// same instance.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, DorriRoSession> _sessionCache;

    // The cleanup thread's default wait interval.
    private readonly TimeSpan _sessionCleanupInterval;
    private readonly IDateTimeProvider dateTimeProvider;

    public ExpiredSessionHandler(
        ConcurrentDictionary<Guid, DorriRoSession> sessionCache,
        ISessionDataProvider sessionDataProvider,
        IReadOnlyHostProvider hostProvider,
        IDateTimeProvider dateTimeProvider,
        TimeSpan sessionCleanupInterval)
    {
        this._sessionCache = sessionCache;
        this._sessionDataProvider = sessionDataProvider;
        this._hostProvider = hostProvider;
        this._sessionCleanupInterval = sessionCleanupInterval;
        this.dateTimeProvider = dateTimeProvider;
    }

    public async Task<TimeSpan> ProcessExpiredSessions()
    {
        try
        {
            var timeNow = dateTimeProvider.UtcNow;

            DateTime? nextExpiresAtTime = null;
            // ToList takes a fixed snapshot so the removal loop does not enumerate the dictionary
            // it changes. Sessions expiring exactly at timeNow count as expired.
            var sessionsToRemove = _sessionCache.Values.Where(e => e.ExpirationTime <= timeNow).ToList();

            if (sessionsToRemove.Count > 0)
            {
                Log.VerboseFormat("Removing expired sessions in cache. Session count: {0}", sessionsToRemove.Count);
            }

            foreach (var sessionToRemove in sessionsToRemove)
            {
                // If another caller already removed the entry, TryRemove just returns false and
                // the loop goes on.
                _sessionCache.TryRemove(sessionToRemove.Id, out _);
            }

            var hostId = _hostProvider.CurrentHost.HostId;
            var dbNextExpired = await _sessionDataProvider.RemoveExpiredGetEarliestTimestamp(hostId);

            // MinBy yields null on an empty cache, so cacheNextExpired is null when no sessions
            // remain.
            var cacheNextExpired = _sessionCache.Values.MinBy(session => session.ExpirationTime)?.ExpirationTime;
            if (dbNextExpired.HasValue && cacheNextExpired.HasValue)
            {
                nextExpiresAtTime = dbNextExpired < cacheNextExpired ? dbNextExpired : cacheNextExpired;
            }
            else if (dbNextExpired.HasValue)
            {
                nextExpiresAtTime = dbNextExpired;
            }
            else if (cacheNextExpired.HasValue)
            {
                nextExpiresAtTime = cacheNextExpired;
            }
            else
            {
                nextExpiresAtTime = null;
            }

            if (nextExpiresAtTime.HasValue)
            {
                // Example: at 10:00:00, with a store earliest of 10:05:00 and a cache earliest of
                // 10:02:00, the earlier 10:02:00 wins and the wait is 00:02:01 with the one-second
                // margin. timeNow was read before the store call, so time spent there is not
                // subtracted.
                Log.VerboseFormat("Waiting for next expired session until: {0}", nextExpiresAtTime);

                // time difference plus a second buffer to have a bit of a margin to not be too quick to trigger again
                return nextExpiresAtTime.Value - timeNow + TimeSpan.FromSeconds(1);
            }

            Log.VerboseFormat("Waiting for {0} to run expired session check", this._sessionCleanupInterval);

            return this._sessionCleanupInterval;
        }
        catch (Exception e)
        {
            Log.Error("Failed to clean-up expired sessions", e);
            return this._sessionCleanupInterval;
        }
    }
}
