/*
 * Caches a session's server tokens keyed by connection id, gives them out, and renews or drops the
 * tokens it is given for a session.
 */
using Dratavo.DorriRo.Framework.Session.Model;

namespace Dratavo.DorriRo.Framework.Session.Implementation.Providers.MobiControl;

internal interface IMobiControlTokenProvider
{
    IReadOnlyDictionary<int, McToken> Tokens { get; }
    McToken PrimaryToken { get; }

    Task<McToken> GetToken(int mcConnectionId);
    Task<IReadOnlyDictionary<int, McToken>> GetAllTokens();
    Task<IEnumerable<McToken>> RenewOrRemoveTokens(Guid sessionId, IEnumerable<McToken> tokensToRenew);
}
