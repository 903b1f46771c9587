using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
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
    /// The role service of the system database, through its im_* stored procedures. The roles of a
    /// resource are read through the role cache; a write empties the cache.
    /// </summary>
    public class DorriRoRoleService : IXSightRoleService
    {
        private readonly IRoleCache roleCache;
        private readonly string connectionString;

        public DorriRoRoleService(IRoleCache roleCache, string connectionString)
        {
            this.roleCache = roleCache ?? throw new ArgumentNullException(nameof(roleCache));
            this.connectionString = connectionString;
        }

        public async Task<IEnumerable<int>> GetUserMembershipAsync(Guid userId) =>
            await ReadAsync("im_GetUserMembership", reader => (int)reader["RoleId"], User(userId));

        /// <summary>
        /// One row per role, connection and permission, grouped into the roles.
        /// </summary>
        public async Task<IEnumerable<MobiControlConnectionRole>> GetResourceRolePermissions(ResourceType resourceType, int resourceId)
        {
            if (roleCache.TryGet(resourceType, resourceId, out var cached))
            {
                return cached;
            }

            var rows = await ReadAsync("im_GetResourceRolePermissions", reader => (Role: new MobiControlConnectionRole
            {
                RoleId = (int)reader["RoleId"],
                RoleName = reader["RoleName"] as string,
                GroupKind = reader["GroupKind"] as string,
                IsSystemAdmin = (bool)reader["IsSystemAdmin"],
                ConnectionId = (int)reader["ConnectionId"],
                ConnectionName = reader["ConnectionName"] as string,
                Inherits = reader["Inherits"] as bool?,
                InheritsFrom = ((reader["InheritsFrom"] as string) ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList(),
            }, Permission: new PermissionEntity
            {
                Id = (int)reader["PermissionId"],
                Name = reader["PermissionName"] as string,
                Category = reader["PermissionCategory"] as string,
                ParentId = reader["PermissionParentId"] as int?,
                IsAllowed = (bool)reader["IsAllowed"],
                ResourceType = resourceType,
            }), Resource(resourceType), Int("@resourceId", resourceId));

            var roles = rows.GroupBy(row => (row.Role.RoleId, row.Role.ConnectionId)).Select(role =>
            {
                var first = role.First().Role;
                first.Permissions = role.Select(row => row.Permission).ToList();
                return first;
            }).ToList();
            roleCache.Set(resourceType, resourceId, roles);
            return roles;
        }

        public async Task<IEnumerable<ResourcePermissionEntity>> GetResourcesPermissionsByUserId(Guid userId, ResourceType resourceType) =>
            await ReadAsync("im_GetResourcesPermissionsByUserId", reader => new ResourcePermissionEntity
            {
                ResourceId = (int)reader["ResourceId"],
                ResourceName = reader["ResourceName"] as string,
                PermissionId = (int)reader["PermissionId"],
                PermissionName = reader["PermissionName"] as string,
                PermissionCategory = reader["PermissionCategory"] as string,
                PermissionParentId = reader["PermissionParentId"] as int? ?? 0,
                IsAllowed = (bool)reader["IsAllowed"],
                PermissionResourceType = (ResourceType)(int)reader["PermissionResourceType"],
            }, User(userId), Resource(resourceType));

        /// <summary>
        /// Sets each role's permissions on the resource, in one transaction.
        /// </summary>
        public async Task UpdateResourcesRolePermissions(int resourceId, ResourceType resourceType, IEnumerable<UpdateResourceRolesEntity> roles)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                await connection.OpenAsync();
                using (var transaction = connection.BeginTransaction())
                {
                    foreach (var role in roles ?? Enumerable.Empty<UpdateResourceRolesEntity>())
                    {
                        foreach (var permission in role.Permissions ?? Enumerable.Empty<PermissionUpdate>())
                        {
                            using (var command = Command(connection, "im_UpdateResourceRolePermission", Int("@resourceId", resourceId), Resource(resourceType), Int("@roleId", role.RoleId),
                                       Int("@permissionId", permission.Id), new SqlParameter("@isAllowed", permission.IsAllowed) { SqlDbType = SqlDbType.Bit }))
                            {
                                command.Transaction = transaction;
                                await command.ExecuteNonQueryAsync();
                            }
                        }
                    }

                    transaction.Commit();
                }
            }

            roleCache.Clear();
        }

        public async Task DeleteResourcePermissions(int resourceId, ResourceType resourceType)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                await connection.OpenAsync();
                using (var command = Command(connection, "im_DeleteResourcePermissions", Int("@resourceId", resourceId), Resource(resourceType)))
                {
                    await command.ExecuteNonQueryAsync();
                }
            }

            roleCache.Clear();
        }

        private static SqlParameter User(Guid userId) => new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier };

        private static SqlParameter Resource(ResourceType resourceType) => Int("@resourceType", (int)resourceType);

        private static SqlParameter Int(string name, int value) => new SqlParameter(name, value) { SqlDbType = SqlDbType.Int };

        private static SqlCommand Command(SqlConnection connection, string procedure, params SqlParameter[] parameters)
        {
            var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = procedure;
            command.Parameters.AddRange(parameters);
            return command;
        }

        private async Task<List<T>> ReadAsync<T>(string procedure, Func<SqlDataReader, T> read, params SqlParameter[] parameters)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                await connection.OpenAsync();
                using (var command = Command(connection, procedure, parameters))
                using (var reader = await command.ExecuteReaderAsync())
                {
                    var rows = new List<T>();
                    while (await reader.ReadAsync())
                    {
                        rows.Add(read(reader));
                    }

                    return rows;
                }
            }
        }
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
