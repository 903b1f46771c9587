/*
 * Loads a session by its id and stores a new or changed session.
 */
using Dratavo.DorriRo.Framework.Session.Model;

namespace Dratavo.DorriRo.Framework.Session.Implementation.Services;

internal interface IInternalSessionService
{
    Task<IXSightSession> GetSessionById(Guid dorriRoSessionId);

    Task AddOrUpdateSession(IXSightSession session);
}
