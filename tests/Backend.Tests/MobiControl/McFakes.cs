using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Security;

namespace Backend.Tests.MobiControl
{
    /// <summary>
    /// Connection records with one stored licence per connection id (null for the default).
    /// </summary>
    internal sealed class FakeMcConnectionsDataProvider : IMcConnectionsDataProvider
    {
        public Dictionary<int, LicenseDetails> Licenses { get; } = new Dictionary<int, LicenseDetails>();

        public Task<LicenseDetails> GetLicenseAsync(int? connectionId = null) =>
            Task.FromResult(Licenses.TryGetValue(connectionId ?? 0, out var license) ? license : null);

        public ICollection<McConnectionsData> GetAll() => throw new NotSupportedException();
        public Task<IEnumerable<McConnectionsData>> GetAllAsync() => throw new NotSupportedException();
        public McConnectionsData Get(int? id) => throw new NotSupportedException();
        public Task<McConnectionsData> GetAsync(int? id) => throw new NotSupportedException();
        public ICollection<McConnectionsData> GetByConnectionName(string connectionName) => throw new NotSupportedException();
        public ICollection<McConnectionsData> GetByIsDefault(bool? isDefault) => throw new NotSupportedException();
        public Task<IEnumerable<McConnectionsData>> GetByConnectionNameAsync(string connectionName) => throw new NotSupportedException();
        public Task<IEnumerable<McConnectionsData>> GetByIsDefaultAsync(bool? isDefault) => throw new NotSupportedException();
        public void Insert(McConnectionsData value) => throw new NotSupportedException();
        public Task<int> InsertAsync(McConnectionsData value, Guid userId, string mcLicense = null) => throw new NotSupportedException();
        public void Update(McConnectionsData value, McConnectionsDataColumns ignoreColumns) => throw new NotSupportedException();
        public Task<int> UpdateAsync(McConnectionsData value, Guid userId, McConnectionsDataColumns ignoreColumns) => throw new NotSupportedException();
        public void Delete(int? id) => throw new NotSupportedException();
        public Task<int> DeleteAsync(int? id) => throw new NotSupportedException();
        public Task UpdateLicenseAsync(int? connectionId, LicenseDetails mcLicense) => throw new NotSupportedException();
        public Task SyncMcInfo() => throw new NotSupportedException();
    }

    internal sealed class FakeMobiControlInfoService : IMobiControlInfoService
    {
        public Version GetVersion(int mcConnectionId) => new Version(2024, 1, 0);
        public Task<Version> GetVersionAsync(int mcConnectionId) => Task.FromResult(GetVersion(mcConnectionId));
        public Task SyncMcInfo(IEnumerable<McConnectionModel> connections) => throw new NotSupportedException();
    }
}
