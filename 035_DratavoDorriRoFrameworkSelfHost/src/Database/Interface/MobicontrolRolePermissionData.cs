/*
 * Carries one role's setting for one permission as plain settable properties, including an
 * optional parent permission id, a nullable inheritance flag and a list of integer ids under
 * InheritsFrom; it holds no logic.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.SelfHost.Database.Interface
{
    public class MobicontrolRolePermissionData
    {
        public int RoleId { get; set; }
        public string RoleName { get; set; }
        public bool IsSystemAdmin { get; set; }
        public int PermissionId { get; set; }
        public string PermissionName { get; set; }
        public string GroupKind { get; set; }
        public bool IsAllowed { get; set; }
        public int? PermissionParentId { get; set; }
        public bool? Inherits { get; set; }
        public IEnumerable<int> InheritsFrom { get; set; }
    }
}
