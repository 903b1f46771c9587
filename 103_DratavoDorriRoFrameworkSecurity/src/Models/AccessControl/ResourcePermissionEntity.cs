/*
 * Flat row that adds the resource name and the permission's category, parent, allowed flag and
 * type to the base ids.
 */
namespace Dratavo.DorriRo.Framework.Security.Models.AccessControl
{
    public class ResourcePermissionEntity : ResourcePermissionEntityBase
    {
        public string ResourceName { get; set; }

        public string PermissionCategory { get; set; }

        public int PermissionParentId { get; set; }

        public bool IsAllowed { get; set; }

        public ResourceType PermissionResourceType { get; set; }
    }
}
