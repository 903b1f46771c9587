/*
 * Declares queue-level operations on the shared SupportQueue model rather than on the storage
 * record, and none of them takes a cancellation token.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Mellerex.Share.Model.SupportRequest;

namespace Dratavo.Mellerex.SupportRequestService.Implementation.Interfaces
{
    public interface ISupportQueueService
    {
        Task<List<SupportQueue>> GetAllSupportQueues();
        Task<SupportQueue> GetSupportQueue(int queueId);
        Task<(SupportQueue, int?, string)> GetSupportQueueAndProfile(int queueId);
        /// <summary>
        /// Pairs the saved queue with a sequence of strings, the same kind of result
        /// ValidateQueueSettings returns for a candidate queue.
        /// </summary>
        Task<(SupportQueue queue, IEnumerable<string> messages)> AddOrUpdateSupportQueue(SupportQueue supportQueue, int? mcConnectionId, string filter);
        Task<string> EnableOrDisableSupportQueue(int queueId, bool enabled);
        Task<string> DeleteSupportQueue(int queueId);
        Task OnQueueChangedEvent(int queueId, SupportRequestQueueStatus? newStatus);
        Task<IEnumerable<string>> ValidateQueueSettings(SupportQueue newQueue);
    }
}
