using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;

namespace Dratavo.DorriRo.Framework.Security.UserAccessControl
{
    /// <summary>
    /// Decides from the roles the user belongs to and the permissions those roles hold. An
    /// identity carrying the system administrator claim, or a user in a system administrator
    /// role, is allowed everything. A user without an id has no roles.
    /// </summary>
    public class AccessControlService : IAccessControlService
    {
        /// <summary>
        /// General permissions are held on no particular resource.
        /// </summary>
        private const int GeneralResourceId = -1;

        private readonly IXSightRoleService roleService;
        private readonly IPermissionRegistry permissionRegistry;

        public AccessControlService(IXSightRoleService roleService, IPermissionRegistry permissionRegistry)
        {
            this.roleService = roleService ?? throw new ArgumentNullException(nameof(roleService));
            this.permissionRegistry = permissionRegistry ?? throw new ArgumentNullException(nameof(permissionRegistry));
        }

        public async Task SetupUserAccessControl(IIdentity identity)
        {
            var isSystemAdmin = await IsUserSystemAdmin(identity.GetUserInfoPublicId(false));
            identity.AddUpdateClaim(HelpDeskClaims.SystemAdminClaimType, isSystemAdmin.ToString(CultureInfo.InvariantCulture));
        }

        public async Task<bool> IsUserSystemAdmin(IIdentity identity)
        {
            return identity.IsSystemAdministrator() || await IsUserSystemAdmin(identity.GetUserInfoPublicId(false));
        }

        public async Task<bool> IsUserSystemAdmin(Guid userId)
        {
            var roles = await GetUserRoles(userId, ResourceType.General, GeneralResourceId);
            return roles.Any(role => role.IsSystemAdmin);
        }

        public async Task<bool> IsUserAllowed(IIdentity identity, params string[] permissions)
        {
            return identity.IsSystemAdministrator() || await IsUserAllowed(identity.GetUserInfoPublicId(false), permissions);
        }

        public async Task<bool> IsUserAllowed(Guid userId, params string[] permissions)
        {
            var roles = await GetUserRoles(userId, ResourceType.General, GeneralResourceId);
            if (roles.Any(role => role.IsSystemAdmin))
            {
                return true;
            }

            var allowed = GetAllowedPermissions(roles);
            return permissions.Length == 0 ? allowed.Count > 0 : permissions.Any(allowed.Contains);
        }

        public async Task<bool> IsUserAllowedFeature(IIdentity identity, ResourceType resourceType, int resourceId, IEnumerable<string> permissions)
        {
            return identity.IsSystemAdministrator() || await IsUserAllowedFeature(identity.GetUserInfoPublicId(false), resourceType, resourceId, permissions);
        }

        public async Task<bool> IsUserAllowedFeature(Guid userId, ResourceType resourceType, int resourceId, IEnumerable<string> permissions)
        {
            if (await IsUserSystemAdmin(userId))
            {
                return true;
            }

            var allowed = GetAllowedPermissions(await GetUserRoles(userId, resourceType, resourceId));
            return permissions.Any(allowed.Contains);
        }

        public async Task<bool> IsUserAllowedFeatures(IIdentity identity, ResourceType resourceType, int resourceId, IEnumerable<string> permissions)
        {
            if (await IsUserSystemAdmin(identity))
            {
                return true;
            }

            var allowed = GetAllowedPermissions(await GetUserRoles(identity.GetUserInfoPublicId(false), resourceType, resourceId));
            return permissions.All(allowed.Contains);
        }

        public async Task<bool> IsUserAllowedAnyFeature(IIdentity identity, ResourceType resourceType, IEnumerable<string> permissions)
        {
            if (await IsUserSystemAdmin(identity))
            {
                return true;
            }

            var resourcePermissions = await GetUserResourcePermissions(identity.GetUserInfoPublicId(false), resourceType);
            return resourcePermissions.Any(permission => permissions.Contains(permission.PermissionName));
        }

        public async Task<bool> IsAllowedToAnyFeatureInResource(IIdentity identity, ResourceType resourceType, int resourceId)
        {
            return (await GetResourcePermission(identity, resourceType, resourceId)).Any();
        }

        public async Task<IEnumerable<string>> GetResourcePermission(IIdentity identity, ResourceType resourceType, int resourceId)
        {
            if (await IsUserSystemAdmin(identity))
            {
                return GetRegisteredPermissionNames(resourceType);
            }

            return GetAllowedPermissions(await GetUserRoles(identity.GetUserInfoPublicId(false), resourceType, resourceId));
        }

        public async Task<bool> IsGroupAdminOfAnyGroup(IIdentity identity)
        {
            return await IsUserSystemAdmin(identity) || await HoldsEveryPermissionOnAnyResource(identity.GetUserInfoPublicId(false), ResourceType.Group);
        }

        public async Task<bool> IsAdminOfAnyFeature(IIdentity identity)
        {
            if (await IsUserSystemAdmin(identity))
            {
                return true;
            }

            var userId = identity.GetUserInfoPublicId(false);
            var resourceTypes = permissionRegistry.GetGroupAdminPermissions()
                .Select(permission => permission.ResourceType)
                .Where(resourceType => resourceType != ResourceType.General)
                .Distinct();
            foreach (var resourceType in resourceTypes)
            {
                if (await HoldsEveryPermissionOnAnyResource(userId, resourceType))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The roles the user belongs to, each with the permissions it holds on the resource.
        /// </summary>
        private async Task<IReadOnlyCollection<MobiControlConnectionRole>> GetUserRoles(Guid userId, ResourceType resourceType, int resourceId)
        {
            if (userId == Guid.Empty)
            {
                return Array.Empty<MobiControlConnectionRole>();
            }

            var membership = (await roleService.GetUserMembershipAsync(userId))?.ToHashSet() ?? new HashSet<int>();
            if (membership.Count == 0)
            {
                return Array.Empty<MobiControlConnectionRole>();
            }

            var roles = await roleService.GetResourceRolePermissions(resourceType, resourceId) ?? Enumerable.Empty<MobiControlConnectionRole>();
            return roles.Where(role => membership.Contains(role.RoleId)).ToList();
        }

        private async Task<IEnumerable<ResourcePermissionEntity>> GetUserResourcePermissions(Guid userId, ResourceType resourceType)
        {
            if (userId == Guid.Empty)
            {
                return Enumerable.Empty<ResourcePermissionEntity>();
            }

            var resourcePermissions = await roleService.GetResourcesPermissionsByUserId(userId, resourceType) ?? Enumerable.Empty<ResourcePermissionEntity>();
            return resourcePermissions.Where(permission => permission.IsAllowed);
        }

        /// <summary>
        /// True when, on one resource of the type, the user holds every permission registered for
        /// that type.
        /// </summary>
        private async Task<bool> HoldsEveryPermissionOnAnyResource(Guid userId, ResourceType resourceType)
        {
            var registered = GetRegisteredPermissionNames(resourceType);
            var resourcePermissions = await GetUserResourcePermissions(userId, resourceType);
            return resourcePermissions
                .GroupBy(permission => permission.ResourceId)
                .Any(resource => !registered.Except(resource.Select(permission => permission.PermissionName)).Any());
        }

        private List<string> GetRegisteredPermissionNames(ResourceType resourceType)
        {
            return permissionRegistry.GetGroupAdminPermissions()
                .Where(permission => permission.ResourceType == resourceType)
                .Select(permission => permission.Name)
                .ToList();
        }

        private static HashSet<string> GetAllowedPermissions(IEnumerable<MobiControlConnectionRole> roles)
        {
            return roles
                .SelectMany(role => role.Permissions ?? Enumerable.Empty<PermissionEntity>())
                .Where(permission => permission.IsAllowed)
                .Select(permission => permission.Name)
                .ToHashSet();
        }
    }
}
