using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.Security.Models.AccessControl
{
    /// <summary>
    /// The permissions known to the system and the default permission sets built from them.
    /// </summary>
    public interface IPermissionRegistry
    {
        /// <summary>
        /// Every permission, each allowed.
        /// </summary>
        IReadOnlyCollection<PermissionEntity> GetGroupAdminPermissions();

        IReadOnlyCollection<PermissionEntity> GetGroupTechnicianPermissions();

        IReadOnlyCollection<PermissionEntity> GetGroupReporterPermissions();

        PermissionConfig GetPermissionConfig();

        /// <summary>
        /// True when the given permission names cover every permission for managing incidents.
        /// </summary>
        bool IsTechnician(IEnumerable<string> permissions);
    }
}
