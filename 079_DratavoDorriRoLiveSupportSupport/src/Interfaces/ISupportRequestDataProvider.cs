/*
 * Declares the asynchronous storage contract for support requests, passed as SupportRequestData:
 * submission, cancellation, assignment to a technician and room, resolution and closing, lookups
 * by id, room, device or technician, filtered and paged listing, statistics, timeout detection,
 * anonymisation and automatic assignment. Unlike the queue provider, every member requires an
 * explicit cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Data;
using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;

namespace Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Interfaces;

public interface ISupportRequestDataProvider
{
    /// <summary>
    /// Returns an int together with the stored record rather than the record alone.
    /// </summary>
    Task<(int, SupportRequestData)> SubmitAsync(SupportRequestType supportRequestType, int queueId, string devId, string extras, CancellationToken cancellationToken);
    Task<SupportRequestData> CancelAsync(int id, CancellationToken cancellationToken);
    /// <summary>
    /// Returns a success flag paired with the record, so a call that reports false still hands back
    /// data.
    /// </summary>
    Task<(bool, SupportRequestData)> AssignAsync(int id, Guid techId, Guid roomId, CancellationToken cancellationToken);
    Task<bool> UnAutoAssignAsync(int id, CancellationToken cancellationToken);
    Task<SupportRequestData> ResolveAsync(int id, CancellationToken cancellationToken);
    /// <summary>
    /// A null queueId passes no queue restriction; the result is the list of records this call
    /// closes.
    /// </summary>
    Task<IList<SupportRequestData>> 
        CloseAllNewAsync(int? queueId, CancellationToken cancellationToken);
    Task<bool> CloseUnResolvedAsync(int id, CancellationToken cancellationToken);
    Task<SupportRequestData> GetByIdAsync(int id, CancellationToken cancellationToken);
    Task<SupportRequestData> ResolveAndGetByRoomIdAsync(Guid roomId, CancellationToken cancellationToken);
    Task<IEnumerable<SupportRequestData>> GetActiveSupportRequestsByRoomIdsAsync(IEnumerable<Guid> roomIds, CancellationToken cancellationToken);
    Task<IList<SupportRequestData>> GetByDeviceIdAsync(string devId, CancellationToken cancellationToken);
    Task<IList<SupportRequestData>> GetByTechnicianIdAsync(Guid techId, CancellationToken cancellationToken);
    /// <summary>
    /// Paged form: take and skip select the page, a null status or sortBy leaves that criterion
    /// unset, and desc picks the sort direction.
    /// </summary>
    Task<IList<SupportRequestData>> GetFilteredAsync(IList<int> queues, int take, int skip,
        SupportRequestStatus? status, string filter, SupportRequestSortingNames? sortBy, bool desc, CancellationToken cancellationToken);
    /// <summary>
    /// Unlike the paged overload, this has no take or skip and returns no data, instead taking an
    /// asynchronous callback over a single SupportRequestData.
    /// </summary>
    Task GetFilteredAsync(Func<SupportRequestData, Task> action, IList<int> queues, SupportRequestStatus? status, string filter, SupportRequestSortingNames? sortBy, bool desc, CancellationToken cancellationToken);
    /// <summary>
    /// Statistics come back as a bare int array, so callers must know the position each element
    /// stands for.
    /// </summary>
    Task<int[]> GetStatByStatusAsync(IList<int> queues, string filter, CancellationToken cancellationToken);
    Task<int[]> GetStatByTypeAsync(IList<int> queues, string filter, CancellationToken cancellationToken);
    Task<Dictionary<int, SupportQueueChartData>> GetStatByQueueAsync(IList<int> queues, string filter, CancellationToken cancellationToken);
    /// <summary>
    /// Returns two ints for the given queues and filter, as a tuple with no named parts.
    /// </summary>
    Task<(int, int)> GetAverageTimeAsync(IList<int> queues, string filter, CancellationToken cancellationToken);
    /// <summary>
    /// numMax is nullable, and the result is a list of request ids rather than full records.
    /// </summary>
    Task<IList<int>> GetTimedOutAsync(int? numMax, CancellationToken cancellationToken);
    Task AnonymizeUsersAsync(IList<string> devIds, IList<Guid> techIds, CancellationToken cancellationToken);
    Task<SupportRequestData> TryAutoAssignNextAsync(int queueId, IList<Guid> techIds, CancellationToken cancellationToken);
    Task<SupportRequestData> AutoAssignAsync(IList<Guid> techIds, int id, CancellationToken cancellationToken);
    /// <summary>
    /// Takes an optional current technician and assignment time, and returns the record paired with
    /// a nullable technician Guid.
    /// </summary>
    Task<(SupportRequestData, Guid?)> ReAutoAssignAsync(IList<Guid> techIds, int id, Guid? techId, DateTime? autoAssignmentTime, CancellationToken cancellationToken);
}
