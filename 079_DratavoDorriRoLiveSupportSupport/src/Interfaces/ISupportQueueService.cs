/*
 * Declares service-level queue operations on the shared SupportQueue model, not the storage record
 * type. Several results are tuples or strings: add-or-update pairs the queue with a sequence of
 * strings, while enable and delete each return a single string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;

namespace Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Interfaces;

public interface ISupportQueueService
{
    Task<List<SupportQueue>> GetAllSupportQueues();
    Task<SupportQueue> GetSupportQueue(int queueId);
    Task<(SupportQueue, int?, string)> GetSupportQueueAndProfile(int queueId);
    /// <summary>
    /// Besides the queue, the caller passes a nullable connection id and a filter string, which the
    /// lookup at GetSupportQueueAndProfile also returns as its int and string parts.
    /// </summary>
    Task<(SupportQueue, IEnumerable<string>)> AddOrUpdateSupportQueue(SupportQueue supportQueue, int? mcConnectionId, string filter);
    Task<string> EnableOrDisableSupportQueue(int queueId, bool enabled);
    Task<string> DeleteSupportQueue(int queueId);
    Task OnQueueChangedEvent(int queueId, SupportRequestQueueStatus? newStatus);
    Task<IEnumerable<string>> ValidateQueueSettings(SupportQueue newQueue);
}
