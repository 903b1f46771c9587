/*
 * Declares the asynchronous storage contract for support queue records, all passed as
 * SupportQueueData: reads of every queue, several by id, or one, an add-or-update write, an enable
 * toggle, deletion and a channel change. Each member takes a cancellation token that defaults to
 * none.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Data;

namespace Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Interfaces;

public interface ISupportQueueDataProvider
{
    Task<List<SupportQueueData>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<List<SupportQueueData>> GetAsync(IEnumerable<int> ids, CancellationToken cancellationToken = default);
    Task<SupportQueueData> GetAsync(int id, CancellationToken cancellationToken = default);
    Task<SupportQueueData> GetExtendedAsync(int id, CancellationToken cancellationToken = default);
    Task<SupportQueueData> AddOrUpdateAsync(SupportQueueData data, CancellationToken cancellationToken = default);
    Task<SupportQueueData> EnableOrDisableAsync(int id, bool enabled, CancellationToken cancellationToken = default);
    Task<bool> DeleteAsync(int id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike the other members, this returns a list of Guid values rather than queue data, and it
    /// is awaitable although its name lacks the Async suffix.
    /// </summary>
    Task<List<System.Guid>> UpdateSupportChannel(int id, int supportChannel, CancellationToken cancellationToken = default);
}
