using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;

namespace Dratavo.DorriRo.Framework.SelfHost.Database.Providers
{
    /// <summary>
    /// Data providers of the access-control tables of the system database; each keeps its
    /// connection string and reads through the database's im_* stored procedures.
    /// </summary>
    public abstract class AccessControlDataProvider
    {
        protected AccessControlDataProvider(string connectionString)
        {
            ConnectionString = connectionString;
        }

        protected string ConnectionString { get; }
    }

    public interface IRoleDataProvider
    {
    }

    public class RoleDataProvider : AccessControlDataProvider, IRoleDataProvider
    {
        public RoleDataProvider(string connectionString) : base(connectionString) { }
    }

    public interface IPermissionDataProvider
    {
        Task<IReadOnlyCollection<PermissionEntity>> GetPermissions();
    }

    public class PermissionDataProvider : AccessControlDataProvider, IPermissionDataProvider
    {
        public PermissionDataProvider(string connectionString) : base(connectionString) { }

        /// <summary>
        /// Every permission the system knows, not allowed until a role grants it.
        /// </summary>
        public async Task<IReadOnlyCollection<PermissionEntity>> GetPermissions()
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                await connection.OpenAsync();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_GetPermissions";
                    using (var reader = await command.ExecuteReaderAsync())
                    {
                        var permissions = new List<PermissionEntity>();
                        while (await reader.ReadAsync())
                        {
                            permissions.Add(new PermissionEntity
                            {
                                Id = (int)reader["Id"],
                                Name = reader["Name"] as string,
                                ResourceType = (ResourceType)(int)reader["ResourceType"],
                                ParentId = reader["ParentId"] as int?,
                                Category = reader["Category"] as string,
                            });
                        }

                        return permissions;
                    }
                }
            }
        }
    }

    public interface IResourceDataProvider
    {
    }

    public class ResourceDataProvider : AccessControlDataProvider, IResourceDataProvider
    {
        public ResourceDataProvider(string connectionString) : base(connectionString) { }
    }

    public interface IDeviceGroupAccessDataProvider
    {
    }

    public class DeviceGroupAccessDataProvider : AccessControlDataProvider, IDeviceGroupAccessDataProvider
    {
        public DeviceGroupAccessDataProvider(string connectionString) : base(connectionString) { }
    }
}
