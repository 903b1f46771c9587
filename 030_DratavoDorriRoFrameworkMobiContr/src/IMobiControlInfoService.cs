/*
 * Reads a connection's MobiControl version either synchronously or asynchronously, and syncs info
 * for given connections.
 */
using Dratavo.DorriRo.Framework.MobiControl.Model;

namespace Dratavo.DorriRo.Framework.MobiControl;

public interface IMobiControlInfoService
{
    Task<Version> GetVersionAsync(int mcConnectionId);
    Version GetVersion(int mcConnectionId);
    Task SyncMcInfo(IEnumerable<McConnectionModel> connections);
}
