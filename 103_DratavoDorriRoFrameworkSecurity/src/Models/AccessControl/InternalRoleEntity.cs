/*
 * Extends the connection role data with the resources the role applies to.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.Security.Models.AccessControl
{
    public class InternalRoleEntity : MobiControlConnectionRole
    {
        public IEnumerable<ResourceEntity> Resources { get; set; }
    }
}
