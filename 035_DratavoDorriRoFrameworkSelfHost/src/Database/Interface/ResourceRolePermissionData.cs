/*
 * Has the same role-and-permission shape as the other permission record, but each row is also tied
 * to a connection (ConnectionId, ConnectionName) and a permission category; it is properties only.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.SelfHost.Database.Interface
{
    public class ResourceRolePermissionData
    {
        public int RoleId { get; set; }
        public string RoleName { get; set; }
        public string GroupKind { get; set; }
        public bool IsSystemAdmin { get; set; }
        public int ConnectionId { get; set; }
        public string ConnectionName { get; set; }
        public int PermissionId { get; set; }
        public string PermissionName { get; set; }
        public string PermissionCategory { get; set; }
        /// <summary>
        /// Unlike the nullable parent id in the other permission record, this is a plain int, so an
        /// unset parent reads as 0.
        /// </summary>
        public int PermissionParentId { get; set; }
        public bool IsAllowed { get; set; }
        public bool? Inherits { get; set; }
        public IEnumerable<int> InheritsFrom { get; set; }
    }
}
