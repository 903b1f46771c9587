using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;

namespace Dratavo.DorriRo.Framework.Security.UserAccessControl
{
    /// <summary>
    /// Roles, the users that belong to them, and the permissions each role holds on resources.
    /// </summary>
    public interface IXSightRoleService
    {
        /// <summary>
        /// Ids of the roles the user belongs to.
        /// </summary>
        Task<IEnumerable<int>> GetUserMembershipAsync(Guid userId);

        /// <summary>
        /// The roles with the permissions each holds on the resource. General permissions are read
        /// with <see cref="ResourceType.General"/> and resource id -1.
        /// </summary>
        Task<IEnumerable<MobiControlConnectionRole>> GetResourceRolePermissions(ResourceType resourceType, int resourceId);

        /// <summary>
        /// The permissions the user's roles hold on the resources of the type, one row per
        /// resource and permission.
        /// </summary>
        Task<IEnumerable<ResourcePermissionEntity>> GetResourcesPermissionsByUserId(Guid userId, ResourceType resourceType);

        Task UpdateResourcesRolePermissions(int resourceId, ResourceType resourceType, IEnumerable<UpdateResourceRolesEntity> roles);

        Task DeleteResourcePermissions(int resourceId, ResourceType resourceType);
    }
}
