/*
 * Declares the request-level service. It handles submit, cancel, accept, resolve, room and
 * participant events, lookups, dashboard fetch, CSV streaming, timeout closing and dashboard
 * updates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Mellerex.Share.Model.Users;
using Dratavo.Mellerex.Share.Model.SupportRequest;
using Dratavo.Mellerex.Share.Model.UniversalMessages.SupportRequest;

namespace Dratavo.Mellerex.SupportRequestService.Implementation.Interfaces
{
    public interface ISupportRequestService
    {
        /// <summary>
        /// The caller supplies successfulResponse, an async callback taking the SupportRequest, and
        /// gets the id and request back as a tuple.
        /// </summary>
        Task<(int id, SupportRequest supportRequest)> HandleSupportRequestSubmit(CommonUserEntity device, SupportRequestType supportRequestType, int queueId, Func<SupportRequest, Task> successfulResponse);
        /// <summary>
        /// isDeviceTriggered defaults to true when a caller omits it.
        /// </summary>
        Task<bool> HandleSupportRequestCancel(int requestId, bool isDeviceTriggered = true);
        /// <summary>
        /// Reports an HttpStatusCode beside the request instead of a bool.
        /// </summary>
        Task<(HttpStatusCode status, SupportRequest supportRequest)> HandleSupportRequestAccept(int requestId, Guid techId);
        Task<bool> HandleRoomClosure(Guid roomId);
        Task HandleParticipantsRemoved(IEnumerable<CommonUserEntity> participants);
        void HandleParticipantsRenamed();
        Task<bool> HandleSupportRequestResolve(int requestId);
        Task<IEnumerable<SupportRequest>> GetSupportRequestsByDeviceId(string devId);
        Task<IEnumerable<SupportRequest>> HandleSupportRequestGetByDeviceId(string devId);
        Task<IEnumerable<SupportRequest>> HandleSupportRequestGetByTechnicianId(Guid techId);
        Task<SupportRequestFetchResponse> HandleSupportRequestDashFetch(string externalId, SupportRequestGetConfig config);
        Task HandleSupportRequestEventXds(SupportRequest supportRequest);
        Task HandleSupportRequestEventLandanix(SupportRequest supportRequest);
        Task<int> CloseTimedOutRequests(int? numMax, CancellationToken cancellationToken);
        /// <summary>
        /// Writes into the responseStream passed in rather than returning content.
        /// </summary>
        Task StreamSupportRequestsCsv(Guid techId, SupportRequestCsvGetConfig config, string csvFileName, Stream responseStream);
        /// <summary>
        /// A synchronous bool check, while SendDashboardUpdate is asynchronous and cancellable.
        /// </summary>
        bool DashboardChanged();
        Task SendDashboardUpdate(CancellationToken cancellationToken);

        /// <summary>
        /// Follows the Try pattern: sortBy and desc are out parameters, and the bool result tells
        /// whether parsing succeeded.
        /// </summary>
        bool TryParseSorting(string str, out SupportRequestSortingNames? sortBy, out bool desc);
        Task CloseAllNewRequests(int? queueId = null);
        Task HandleRoomOwnerUpdated(Guid roomId);
        Task<IEnumerable<SupportRequest>> GetActiveSupportRequestByRooms(IEnumerable<Guid> roomIds);
    }
}
