/*
 * Carries only a list of role ids.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.Security.Models.AccessControl
{
    public class RoleAdminContract
    {
        public IEnumerable<int> RoleIds { get; set; }
    }
}
