/*
 * Groups one role id, a set of permission changes, identity ids and a resource type into a single
 * update.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.Security.Models.AccessControl
{
    public class UpdateResourceRolesEntity
    {
        public int RoleId { get; set; }
        public IEnumerable<PermissionUpdate> Permissions { get; set; }
        public IEnumerable<int> IdentityIds { get; set; }
        public ResourceType ResourcesType { get; set; }
    }
}
