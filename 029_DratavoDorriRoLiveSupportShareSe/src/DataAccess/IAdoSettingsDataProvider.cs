/*
 * Defines the asynchronous storage operations for name/value settings rows: lookup by one name, by
 * several names or by search, insert, update with a column-ignore mask, bulk upsert, and a
 * device-config write. SettingsDataProvider implements each call by opening its own connection and
 * running one stored procedure.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.Share.Settings.DataAccess
{
    /// <remarks/>
    public interface IAdoSettingsDataProvider
    {
        /// <remarks/>
        Task<IEnumerable<SettingsData>> GetByNameAsync(string name, CancellationToken cancellationToken);

        /// <remarks/>
        Task<IEnumerable<SettingsData>> GetByNamesAsync(IEnumerable<string> names, CancellationToken cancellationToken);

        /// <remarks/>
        Task<int> UpdateAsync(SettingsData value, SettingsDataColumns ignoreColumns, CancellationToken cancellationToken);

        /// <remarks/>
        Task<int> UpsertBulkAsync(IEnumerable<SettingsData> values, CancellationToken cancellationToken);

        /// <remarks/>
        Task<int> InsertAsync(SettingsData value, CancellationToken cancellationToken);

        /// <summary>
        /// Returns every row the search procedure matches; a null search name is sent as DBNull.
        /// </summary>
        Task<IEnumerable<SettingsData>> SearchByNameAsync(string searchName, CancellationToken cancellationToken);

        /// <summary>
        /// Returns no row count, unlike the other writes.
        /// </summary>
        Task UpdateLandanixDeviceConfigAsync(string name, string value, CancellationToken cancellationToken);
    }
}
