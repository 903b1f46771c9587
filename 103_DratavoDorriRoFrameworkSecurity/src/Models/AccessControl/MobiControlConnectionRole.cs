/*
 * Carries one role as seen on a connection: role and identity ids, name, admin flag, group kind,
 * inheritance settings and its permission list, with no logic.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.Security.Models.AccessControl
{
    public class MobiControlConnectionRole
    {
        public int RoleId { get; set; }
        public int IdentityId { get; set; }
        public string RoleName { get; set; }
        public bool IsSystemAdmin { get; set; }
        public string GroupKind { get; set; }
        public int ConnectionId { get; set; }
        public string ConnectionName { get; set; }
        /// <summary>
        /// Nullable, so an absent value differs from false.
        /// </summary>
        public bool? Inherits { get; set; }
        public IEnumerable<int> InheritsFrom { get; set; }
        public IEnumerable<PermissionEntity> Permissions { get; set; }
    }
}
