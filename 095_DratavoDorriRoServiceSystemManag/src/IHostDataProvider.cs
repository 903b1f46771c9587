namespace Dratavo.DorriRo.Service.SystemManagement.Database.Interface
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Writes the hosts registered in the system database.
    /// </summary>
    public interface IHostDataProvider
    {
        void Insert(HostData value);

        /// <summary>
        /// Writes the columns not named in ignoreColumns of the host with value's Id.
        /// </summary>
        void Update(HostData value, HostDataColumns ignoreColumns);

        Task<int> UpdateAsync(HostData value, HostDataColumns ignoreColumns, CancellationToken cancellationToken = default);

        /// <summary>
        /// The host with the given public id, or null.
        /// </summary>
        Task<HostData> GetByHostPublicIdAsync(Guid hostPublicId, CancellationToken cancellationToken = default);
    }
}
