/*
 * Declares the asynchronous storage contract for SupportRequestData. It covers submit, cancel,
 * assign, resolve and close; lookups by id, room, device or technician; filtered queries and
 * statistics; timeout scans; anonymization; and auto-assignment. Every method requires an explicit
 * cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Mellerex.Share.Model.SupportRequest;
using Dratavo.Mellerex.SupportRequestService.Implementation.Data;

namespace Dratavo.Mellerex.SupportRequestService.Implementation.Interfaces
{
    public interface ISupportRequestDataProvider
    {
        /// <summary>
        /// Returns the new id beside the stored record as a named tuple.
        /// </summary>
        Task<(int id, SupportRequestData data)> SubmitAsync(SupportRequestType supportRequestType, int queueId, string devId, string extras, CancellationToken cancellationToken);
        Task<SupportRequestData> CancelAsync(int id, CancellationToken cancellationToken);
        /// <summary>
        /// The bool result comes back beside the record in a named tuple.
        /// </summary>
        Task<(bool success, SupportRequestData data)> AssignAsync(int id, Guid techId, Guid roomId, CancellationToken cancellationToken);
        Task<bool> UnAutoAssignAsync(int id, CancellationToken cancellationToken);
        Task<SupportRequestData> ResolveAsync(int id, CancellationToken cancellationToken);
        Task<IList<SupportRequestData>> CloseAllNewAsync(int? queueId, CancellationToken cancellationToken);
        Task<bool> CloseUnResolvedAsync(int id, CancellationToken cancellationToken);

        Task<SupportRequestData> GetByIdAsync(int id, CancellationToken cancellationToken);
        Task<SupportRequestData> ResolveAndGetByRoomIdAsync(Guid roomId, CancellationToken cancellationToken);
        Task<IEnumerable<SupportRequestData>> GetActiveSupportRequestsByRoomIdsAsync(IEnumerable<Guid> roomIds, CancellationToken cancellationToken);
        Task<IList<SupportRequestData>> GetByDeviceIdAsync(string devId, CancellationToken cancellationToken);
        Task<IList<SupportRequestData>> GetByTechnicianIdAsync(Guid techId, CancellationToken cancellationToken);
        /// <summary>
        /// Paged overload: take and skip bound the page, status and sortBy are optional, and desc
        /// picks the direction.
        /// </summary>
        Task<IList<SupportRequestData>> GetFilteredAsync(IList<int> queues, int take, int skip,
            SupportRequestStatus? status, string filter, SupportRequestSortingNames? sortBy, bool desc, CancellationToken cancellationToken);
        /// <summary>
        /// Callback overload of the query above with no take or skip: records go to the async
        /// action instead of into a returned list.
        /// </summary>
        Task GetFilteredAsync(Func<SupportRequestData, Task> action, IList<int> queues, SupportRequestStatus? status,
            string filter, SupportRequestSortingNames? sortBy, bool desc, CancellationToken cancellationToken);
        /// <summary>
        /// Returns a bare int array, unlike GetStatByQueueAsync below, which returns a dictionary
        /// keyed by int.
        /// </summary>
        Task<int[]> GetStatByStatusAsync(IList<int> queues, string filter, CancellationToken cancellationToken);
        Task<int[]> GetStatByTypeAsync(IList<int> queues, string filter, CancellationToken cancellationToken);
        Task<Dictionary<int, SupportQueueChartData>> GetStatByQueueAsync(IList<int> queues, string filter,
            CancellationToken cancellationToken);
        Task<(int assignAverage, int resolveAverage)> GetAverageTimeAsync(IList<int> queues, string filter,
            CancellationToken cancellationToken);
        /// <summary>
        /// numMax is nullable, and the result is a list of ints rather than records.
        /// </summary>
        Task<IList<int>> GetTimedOutAsync(int? numMax, CancellationToken cancellationToken);
        Task AnonymizeUsersAsync(IList<string> devIds, IList<Guid> techIds, CancellationToken cancellationToken);

        Task<SupportRequestData> TryAutoAssignNextAsync(int queueId, IList<Guid> techIds, CancellationToken cancellationToken);
        Task<SupportRequestData> AutoAssignAsync(IList<Guid> techIds, int id, CancellationToken cancellationToken);
        /// <summary>
        /// Besides the technician Guid list shared with the two calls above, it takes an optional
        /// techId and time and returns a nullable Guid beside the record.
        /// </summary>
        Task<(SupportRequestData, Guid?)> ReAutoAssignAsync(IList<Guid> techIds, int id, Guid? techId, DateTime? autoAssignmentTime, CancellationToken cancellationToken);
    }
}
