/*
 * Declares two logging calls: one records a user's role for a session, the other the URIs
 * requested within it.
 */
namespace Dratavo.DorriRo.Framework.UsageStatistics
{
    public interface IUsageStatisticsLogger
    {
        void LogAccess(string user, string role, string sessionId);
        void LogTrackingUris(string user, string sessionId, string angularUriPath, string angularUriQuery,
            string resourceUriPath, string resourceUriQuery, string requestType);
    }
}
