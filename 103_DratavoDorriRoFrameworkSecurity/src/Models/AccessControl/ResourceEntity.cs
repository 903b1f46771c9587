/*
 * Describes one resource by id, name and type, together with the permissions that apply to it.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.Security.Models.AccessControl
{
    public class ResourceEntity
    {
        public int ResourceId { get; set; }
        public string ResourceName { get; set; }
        public ResourceType ResourceType { get; set; }
        public IEnumerable<PermissionEntity> Permissions { get; set; }
    }
}
