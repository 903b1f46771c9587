using System.Collections.Generic;
using System.Security.Principal;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;

namespace Dratavo.DorriRo.Framework.Security.UserAccessControl
{
    /// <summary>
    /// Links the signed-in user to the user's accounts on the management-server connections.
    /// </summary>
    public interface IXSightUserReferenceService
    {
        /// <summary>
        /// One reference per connection.
        /// </summary>
        Task<IEnumerable<UserReferenceEntity>> GetUserPrincipals(IIdentity identity);
    }
}
