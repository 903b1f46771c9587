/*
 * Requests permission changes for one resource; ResourceType here is a nullable int, not the
 * ResourceType enum.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.Security.Models.AccessControl
{
    public class UpdateResourcePermissionEntity
    {
        public int ResourceId { get; set; }

        public int? ResourceType { get; set; }

        public IEnumerable<PermissionUpdate> Permissions { get; set; }
    }
}
