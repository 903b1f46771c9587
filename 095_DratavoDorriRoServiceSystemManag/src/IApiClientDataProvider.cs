namespace Dratavo.DorriRo.Service.SystemManagement.Database.Interface
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Reads and writes the registered API clients.
    /// </summary>
    public interface IApiClientDataProvider
    {
        Task<int> InsertAsync(ApiClientData value, CancellationToken cancellationToken = default);

        Task<int> DeleteAsync(System.Nullable<int> id, CancellationToken cancellationToken = default);

        ICollection<ApiClientData> GetAll();

        Task<IEnumerable<ApiClientData>> GetAllAsync(CancellationToken cancellationToken = default);

        Task<IEnumerable<ApiClientData>> GetByClientIdAsync(string clientId, CancellationToken cancellationToken = default);

        Task<IEnumerable<ApiClientData>> GetByIsDefaultAsync(System.Nullable<bool> isDefault, CancellationToken cancellationToken = default);
    }
}
