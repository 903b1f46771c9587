using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;

namespace Backend.Tests.FrameworkSecurity
{
    /// <summary>
    /// Roles held in memory: who belongs to which role, and what each role holds on which resource.
    /// </summary>
    internal sealed class FakeRoleService : IXSightRoleService
    {
        private readonly Dictionary<Guid, int[]> membership = new();
        private readonly List<(ResourceType Type, int ResourceId, MobiControlConnectionRole Role)> grants = new();

        public FakeRoleService AddMember(Guid userId, params int[] roleIds)
        {
            membership[userId] = roleIds;
            return this;
        }

        public FakeRoleService Grant(int roleId, ResourceType type, int resourceId, bool isSystemAdmin, params (string Name, bool IsAllowed)[] permissions)
        {
            grants.Add((type, resourceId, new MobiControlConnectionRole
            {
                RoleId = roleId,
                IsSystemAdmin = isSystemAdmin,
                Permissions = permissions.Select(p => new PermissionEntity { Name = p.Name, IsAllowed = p.IsAllowed, ResourceType = type }).ToList()
            }));
            return this;
        }

        public Task<IEnumerable<int>> GetUserMembershipAsync(Guid userId) =>
            Task.FromResult<IEnumerable<int>>(membership.TryGetValue(userId, out var roles) ? roles : Array.Empty<int>());

        public Task<IEnumerable<MobiControlConnectionRole>> GetResourceRolePermissions(ResourceType resourceType, int resourceId) =>
            Task.FromResult(grants.Where(g => g.Type == resourceType && g.ResourceId == resourceId).Select(g => g.Role));

        public Task<IEnumerable<ResourcePermissionEntity>> GetResourcesPermissionsByUserId(Guid userId, ResourceType resourceType)
        {
            var roles = membership.TryGetValue(userId, out var ids) ? ids : Array.Empty<int>();
            return Task.FromResult(grants
                .Where(g => g.Type == resourceType && roles.Contains(g.Role.RoleId))
                .SelectMany(g => g.Role.Permissions.Select(p => new ResourcePermissionEntity
                {
                    ResourceId = g.ResourceId,
                    PermissionName = p.Name,
                    IsAllowed = p.IsAllowed
                })));
        }

        public Task UpdateResourcesRolePermissions(int resourceId, ResourceType resourceType, IEnumerable<UpdateResourceRolesEntity> roles) =>
            throw new NotSupportedException();

        public Task DeleteResourcePermissions(int resourceId, ResourceType resourceType) =>
            throw new NotSupportedException();
    }
}
