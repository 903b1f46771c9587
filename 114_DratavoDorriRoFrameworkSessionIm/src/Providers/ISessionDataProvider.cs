/*
 * Declares the storage operations for session rows and their stored server tokens. Sessions are
 * read, written and deleted by id, and scoped by host id where a host is given. Token queries
 * support renewal by returning the tokens due by a given time or the ones expiring soonest.
 */
using Dratavo.DorriRo.Framework.Providers.Ado.Implementation.Providers.Ado;

namespace Dratavo.DorriRo.Framework.Session.Implementation.Providers;

internal interface ISessionDataProvider
{
    Task<IEnumerable<SessionData>> GetAsync(int? hostId, IEnumerable<Guid> sessionIds, CancellationToken cancellationToken);

    Task<int> SetAsync(SessionData value, CancellationToken cancellationToken);

    Task<int> DeleteAsync(IEnumerable<Guid> sessionIds, CancellationToken cancellationToken);

    Task<DateTime?> RemoveExpiredGetEarliestTimestamp(int hostId, CancellationToken cancellationToken = default);

    Task<IEnumerable<McTokenData>> GetMcTokensToRenew(DateTime expireBeforeOrAt, int hostId, CancellationToken cancellationToken = default);

    Task<IEnumerable<McTokenData>> GetEarliestToExpireMcTokens(int hostId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Each token key is a pair of a Guid and an int, matching the two-part identity of a stored
    /// token.
    /// </summary>
    Task<int> DeleteMcTokensAsync(IEnumerable<Tuple<Guid, int>> mcTokenKeys, CancellationToken cancellationToken = default);

    Task DeleteSessionsByUserIdAsync(Guid userId, CancellationToken cancellationToken);
}
