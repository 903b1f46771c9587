using System.Collections.Generic;
using System.Security.Claims;

namespace Dratavo.DorriRo.Framework.AccessControl.Providers
{
    /// <summary>
    /// Tells which actions an identity may take on a resource of type T.
    /// </summary>
    public interface ISecurityProvider<T>
        where T : class
    {
        IEnumerable<string> GetAllowableActions(ClaimsIdentity identity, string resourceName, T resource);
    }
}
