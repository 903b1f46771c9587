/*
 * Holds three lists of permission ids, one per preset role; PermissionRegistry.GetPermissionConfig
 * fills them.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.Security.Models.AccessControl
{
    public class PermissionConfig
    {
        public IEnumerable<int> TechinicianPermissionIds { get; set; }

        public IEnumerable<int> ReporterPermissionsIds { get; set; }

        public IEnumerable<int> ViewerPermissionsIds { get; set; }
    }
}
