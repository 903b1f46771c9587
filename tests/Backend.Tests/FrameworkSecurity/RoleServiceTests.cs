using System;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Xunit;

namespace Backend.Tests.FrameworkSecurity
{
    public class RoleServiceTests
    {
        /// <summary>
        /// The roles of a resource stay cached until the roles are synced; then they are read from
        /// the role store again (here none: the empty connection string fails on open).
        /// </summary>
        [Fact]
        public async Task Resource_roles_come_from_the_cache_until_the_roles_are_synced()
        {
            var cache = new RoleCache();
            var service = new DorriRoRoleService(cache, string.Empty);
            var roles = new[] { new MobiControlConnectionRole { RoleId = 3, Permissions = new[] { new PermissionEntity { Id = 1, Name = "AccessIM", IsAllowed = true } } } };
            cache.Set(ResourceType.SupportQueue, 5, roles);

            Assert.Same(roles, await service.GetResourceRolePermissions(ResourceType.SupportQueue, 5));
            await Assert.ThrowsAsync<InvalidOperationException>(() => service.GetResourceRolePermissions(ResourceType.SupportQueue, 6));

            await new RoleSyncService(cache).OnRolesSynced();
            await Assert.ThrowsAsync<InvalidOperationException>(() => service.GetResourceRolePermissions(ResourceType.SupportQueue, 5));
        }
    }
}
