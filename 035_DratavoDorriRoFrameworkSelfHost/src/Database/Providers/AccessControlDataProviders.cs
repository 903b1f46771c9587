using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;

namespace Dratavo.DorriRo.Framework.SelfHost.Database.Providers
{
    /// <summary>
    /// Data providers of the access-control tables of the system database. Their stored
    /// procedures are not in the first commit: each keeps its connection string, and a read fails
    /// with NotSupportedException.
    /// </summary>
    public abstract class AccessControlDataProvider
    {
        protected AccessControlDataProvider(string connectionString)
        {
            ConnectionString = connectionString;
        }

        protected string ConnectionString { get; }

        protected static NotSupportedException NotAvailable() =>
            new NotSupportedException("The access-control procedures of the system database are not in the first commit.");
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

        public Task<IReadOnlyCollection<PermissionEntity>> GetPermissions() => throw NotAvailable();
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
