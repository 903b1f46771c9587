using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.CodeDom.Compiler;


namespace Dratavo.Mellerex.Share.Settings.DataAccess
{
	/// <summary>
	/// Provides an interface for a strong-typed data access object (DAO) as an abstraction of SqlClient for table(s). 
	/// </summary>
	public interface IAdoSettingsDataProvider
	{
		Task<IEnumerable<SettingsData>> GetByNameAsync(string name, CancellationToken cancellationToken);
		Task<IEnumerable<SettingsData>> GetByNamesAsync(IEnumerable<string> names, CancellationToken cancellationToken);
		Task<int> UpdateAsync(SettingsData value, SettingsDataColumns ignoreColumns, CancellationToken cancellationToken);
		Task<int> UpsertBulkAsync(IEnumerable<SettingsData> values, CancellationToken cancellationToken);
		Task<int> InsertAsync(SettingsData value, CancellationToken cancellationToken);
		Task<IEnumerable<SettingsData>> SearchByNameAsync(string searchName, CancellationToken cancellationToken);
	}
}
