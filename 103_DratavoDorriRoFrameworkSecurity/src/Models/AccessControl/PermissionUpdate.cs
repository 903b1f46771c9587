/*
 * Sets one permission, by Id, to allowed or denied.
 */
namespace Dratavo.DorriRo.Framework.Security.Models.AccessControl
{
    public class PermissionUpdate
    {
        public int Id { get; set; }
        public bool IsAllowed { get; set; }
    }
}
