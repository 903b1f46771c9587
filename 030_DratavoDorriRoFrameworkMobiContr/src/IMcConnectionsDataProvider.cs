using System.Linq.Expressions;

using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Security;

namespace Dratavo.DorriRo.Framework.MobiControl;

/// <summary>
/// Stores connection records in their encrypted form.
/// </summary>
public interface IMcConnectionsDataProvider
{
    ICollection<McConnectionsData> GetAll();
    Task<IEnumerable<McConnectionsData>> GetAllAsync();


    /// <summary>
    /// Gets a record.
    /// </summary>
    McConnectionsData Get(int? id);

    /// <summary>
    /// Gets a record.
    /// </summary>
    Task<McConnectionsData?> GetAsync(int? id);

    /// <summary>
    /// Gets records by connection name.
    /// </summary>
    ICollection<McConnectionsData> GetByConnectionName(string? connectionName);

    /// <summary>
    /// Gets records by default flag.
    /// </summary>
    ICollection<McConnectionsData> GetByIsDefault(bool? isDefault);

    Task<IEnumerable<McConnectionsData>> GetByConnectionNameAsync(string connectionName);
    Task<IEnumerable<McConnectionsData>> GetByIsDefaultAsync(bool? isDefault);

    /// <summary>
    /// Inserts a record.
    /// </summary>
    void Insert(McConnectionsData value);
    /// <summary>
    /// Returns an int result. The license, when given, is stored along with the record.
    /// </summary>
    Task<int> InsertAsync(McConnectionsData value, Guid userId, string? mcLicense = null);

    /// <summary>
    /// Updates a record.
    /// </summary>
    void Update(McConnectionsData value, McConnectionsDataColumns ignoreColumns);
    Task<int> UpdateAsync(McConnectionsData value, Guid userId, McConnectionsDataColumns ignoreColumns);

    /// <summary>
    /// Deletes records.
    /// </summary>
    void Delete(int? id);
    /// <summary>
    /// Returns an int result.
    /// </summary>
    Task<int> DeleteAsync(int? id);

    Task<LicenseDetails> GetLicenseAsync(int? connectionId = null);
    Task UpdateLicenseAsync(int? connectionId, LicenseDetails mcLicense);
    Task SyncMcInfo();
}
