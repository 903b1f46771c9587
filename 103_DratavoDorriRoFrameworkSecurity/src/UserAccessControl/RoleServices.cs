using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;

namespace Dratavo.DorriRo.Framework.Security.UserAccessControl
{
    /// <summary>
    /// Role permissions per resource, kept until the roles are synchronized again.
    /// </summary>
    public interface IRoleCache
    {
        bool TryGet(ResourceType resourceType, int resourceId, out IEnumerable<MobiControlConnectionRole> roles);

        void Set(ResourceType resourceType, int resourceId, IEnumerable<MobiControlConnectionRole> roles);

        void Clear();
    }

    public class RoleCache : IRoleCache
    {
        private readonly ConcurrentDictionary<(ResourceType, int), IEnumerable<MobiControlConnectionRole>> roles = new();

        public bool TryGet(ResourceType resourceType, int resourceId, out IEnumerable<MobiControlConnectionRole> value) =>
            roles.TryGetValue((resourceType, resourceId), out value);

        public void Set(ResourceType resourceType, int resourceId, IEnumerable<MobiControlConnectionRole> value) =>
            roles[(resourceType, resourceId)] = value;

        public void Clear() => roles.Clear();
    }

    /// <summary>
    /// Synchronized roles make the cached role permissions stale: both events empty the cache.
    /// </summary>
    public class RoleSyncService : IRoleSyncService
    {
        private readonly IRoleCache roleCache;

        public RoleSyncService(IRoleCache roleCache)
        {
            this.roleCache = roleCache ?? throw new ArgumentNullException(nameof(roleCache));
        }

        public Task OnStartup()
        {
            roleCache.Clear();
            return Task.CompletedTask;
        }

        public Task OnRolesSynced()
        {
            roleCache.Clear();
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The role service of the system database. Its stored procedures are not in the first
    /// commit, so the reads and writes of the role store are not available here.
    /// </summary>
    public class DorriRoRoleService : IXSightRoleService
    {
        private readonly IRoleCache roleCache;

        public DorriRoRoleService(IRoleCache roleCache)
        {
            this.roleCache = roleCache ?? throw new ArgumentNullException(nameof(roleCache));
        }

        public Task<IEnumerable<int>> GetUserMembershipAsync(Guid userId) => throw NotAvailable();

        public Task<IEnumerable<MobiControlConnectionRole>> GetResourceRolePermissions(ResourceType resourceType, int resourceId) =>
            roleCache.TryGet(resourceType, resourceId, out var roles) ? Task.FromResult(roles) : throw NotAvailable();

        public Task<IEnumerable<ResourcePermissionEntity>> GetResourcesPermissionsByUserId(Guid userId, ResourceType resourceType) => throw NotAvailable();

        public Task UpdateResourcesRolePermissions(int resourceId, ResourceType resourceType, IEnumerable<UpdateResourceRolesEntity> roles) => throw NotAvailable();

        public Task DeleteResourcePermissions(int resourceId, ResourceType resourceType) => throw NotAvailable();

        private static NotSupportedException NotAvailable() => new NotSupportedException("The role store of the system database is not in the first commit.");
    }

    /// <summary>
    /// Which device groups a caller may reach.
    /// </summary>
    public interface IDeviceGroupAccessService
    {
    }

    public class DeviceGroupAccessService : IDeviceGroupAccessService
    {
    }
}
