/*
 * Bitwise check that every flag in param is present in permissions; None always passes.
 */
namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    public static class RCPermissionsExtensions
    {
        public static bool HasPermission(this RCPermissions permissions, RCPermissions param)
        {
            return (permissions & param) == param;
        }
    }
}
