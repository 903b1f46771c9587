/*
 * Flat row joining one role with one permission and optionally a resource, with allowed flag and
 * inheritance settings.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.Security.Models.AccessControl
{
    public class RolePermissionEntity
    {
        public int RoleId { get; set; }

        public string RoleName { get; set; }

        public bool IsSystemAdmin { get; set; }

        public int PermissionId { get; set; }

        public string PermissionName { get; set; }

        public bool IsAllowed { get; set; }

        public int? PermissionParentId { get; set; }

        public ResourceType ResourceType { get; set; }

        /// <summary>
        /// Nullable, so a row may carry no resource.
        /// </summary>
        public int? ResourceId { get; set; }

        public string ResourceName { get; set; }

        public bool? Inherits { get; set; }

        public IEnumerable<int> InheritsFrom { get; set; }
    }
}
