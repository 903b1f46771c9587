/*
 * Declares the asynchronous storage contract for SupportQueueData records. It covers reading all
 * records, several records by id or one record by id, writing, toggling an enabled flag, deleting,
 * and changing a support channel. Each call takes an optional cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Mellerex.SupportRequestService.Implementation.Data;

namespace Dratavo.Mellerex.SupportRequestService.Implementation.Interfaces
{
    public interface ISupportQueueDataProvider
    {
        Task<List<SupportQueueData>> GetAllAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// Batch overload of the single-id lookup below: many ids go in and one list comes back.
        /// </summary>
        Task<List<SupportQueueData>> GetAsync(IEnumerable<int> ids, CancellationToken cancellationToken = default);
        Task<SupportQueueData> GetAsync(int id, CancellationToken cancellationToken = default);
        Task<SupportQueueData> GetExtendedAsync(int id, CancellationToken cancellationToken = default);
        Task<SupportQueueData> AddOrUpdateAsync(SupportQueueData data, CancellationToken cancellationToken = default);
        Task<SupportQueueData> EnableOrDisableAsync(int id, bool enabled, CancellationToken cancellationToken = default);
        Task<bool> DeleteAsync(int id, CancellationToken cancellationToken = default);
        Task<List<Guid>> UpdateSupportChannel(int id, int supportChannel, CancellationToken cancellationToken = default);
    }
}
