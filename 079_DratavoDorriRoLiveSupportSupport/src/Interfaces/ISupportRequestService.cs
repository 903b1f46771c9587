/*
 * Declares the support request workflow exposed to callers, on the shared SupportRequest model:
 * device submission, cancellation, technician acceptance, resolution, reactions to room and
 * participant changes, lookups, dashboard fetching and updates, timed-out closing and CSV export.
 * Sorting strings are parsed through a Try pattern, and several handlers report success as a bool.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.SupportRequest;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;

namespace Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Interfaces;

public interface ISupportRequestService
{
    /// <summary>
    /// The caller supplies an asynchronous callback taking the created SupportRequest, and the
    /// result pairs an int with that request.
    /// </summary>
    Task<(int, SupportRequest)> HandleSupportRequestSubmit(CommonUserEntity device, SupportRequestType supportRequestType, int queueId,
        Func<SupportRequest, Task> successfulResponse);
    /// <summary>
    /// isDeviceTriggered defaults to true, so staff-side callers must pass false explicitly.
    /// </summary>
    Task<bool> HandleSupportRequestCancel(int requestId, bool isDeviceTriggered = true);
    /// <summary>
    /// Reports outcome as an HTTP status code alongside the request, so this maps directly onto a
    /// web response.
    /// </summary>
    Task<(HttpStatusCode, SupportRequest)> HandleSupportRequestAccept(int requestId, Guid techId);
    Task<bool> HandleRoomClosure(Guid roomId);
    Task HandleParticipantsRemoved(IEnumerable<CommonUserEntity> participants);
    /// <summary>
    /// The only synchronous handler here besides DashboardChanged and TryParseSorting; it takes no
    /// arguments and returns nothing.
    /// </summary>
    void HandleParticipantsRenamed();
    Task<bool> HandleSupportRequestResolve(int requestId);
    Task<IEnumerable<SupportRequest>> GetSupportRequestsByDeviceId(string devId);

    Task<IEnumerable<SupportRequest>> HandleSupportRequestGetByDeviceId(string devId);
    Task<IEnumerable<SupportRequest>> HandleSupportRequestGetByTechnicianId(Guid techId);
    Task<SupportRequestFetchResponse> HandleSupportRequestDashFetch(string externalId, SupportRequestGetConfig config);
    Task HandleSupportRequestEventXds(SupportRequest supportRequest);
    Task HandleSupportRequestEventLandanix(SupportRequest supportRequest);
    /// <summary>
    /// numMax is nullable and the call is cancellable; it returns an int.
    /// </summary>
    Task<int> CloseTimedOutRequests(int? numMax, CancellationToken cancellationToken);
    /// <summary>
    /// Writes the CSV into the caller-owned responseStream under the given file name instead of
    /// returning data.
    /// </summary>
    Task StreamSupportRequestsCsv(Guid techId, SupportRequestCsvGetConfig config, string csvFileName, Stream responseStream);
    bool DashboardChanged();
    Task SendDashboardUpdate(CancellationToken cancellationToken);
    /// <summary>
    /// Follows the Try pattern: returns false on a string it cannot parse, with sortBy nullable in
    /// the out values.
    /// </summary>
    bool TryParseSorting(string str, out SupportRequestSortingNames? sortBy, out bool desc);
    /// <summary>
    /// Passing no queueId leaves it null, matching the nullable queue argument of CloseAllNewAsync.
    /// </summary>
    Task CloseAllNewRequests(int? queueId = null);
    Task HandleRoomOwnerUpdated(Guid roomId);
    /// <summary>
    /// Returns the support requests active for their respective room IDs.
    /// </summary>
    Task<IEnumerable<SupportRequest>> GetActiveSupportRequestByRooms(IEnumerable<Guid> roomIds);
}
