/*
 * Minimal link between a resource id and a permission id and name.
 */
namespace Dratavo.DorriRo.Framework.Security.Models.AccessControl
{
    public class ResourcePermissionEntityBase
    {
        public int ResourceId { get; set; }

        public int PermissionId { get; set; }

        public string PermissionName { get; set; }
    }
}
