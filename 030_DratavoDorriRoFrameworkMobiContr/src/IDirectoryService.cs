using System.Security.Claims;
using System.Security.Principal;

namespace Dratavo.DorriRo.Framework.MobiControl;

/// <summary>
/// Reads directory structures from a MobiControl connection.
/// </summary>
public interface IDirectoryService
{
    /// <summary>
    /// Gets the directory structure in dos path format.
    /// </summary>
    Task<IEnumerable<string>> GetDirectoryConnections(IIdentity identity, int connectionId);
}
