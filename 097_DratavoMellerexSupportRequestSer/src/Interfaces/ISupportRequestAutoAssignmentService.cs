/*
 * Declares the operations for automatic assignment of SupportRequest items, mixing asynchronous
 * calls with synchronous ones.
 */
using System;
using System.Threading.Tasks;
using Dratavo.Mellerex.Share.Model.SupportRequest;

namespace Dratavo.Mellerex.SupportRequestService.Implementation.Interfaces
{
    public interface ISupportRequestAutoAssignmentService
    {
        Task HandleAutoAssignmentRequest(SupportRequest supportRequest);
        void CancelAutoAssignmentTimeout(SupportRequest supportRequest);

        Task OnQueueChangedEvent(int queueId);
        /// <summary>
        /// Synchronous and takes no arguments, unlike OnTechnicianUnavailable, which takes a user
        /// id and returns a task.
        /// </summary>
        void OnTechnicianAvailable();
        Task OnTechnicianUnavailable(Guid userId);
        bool GotAutoAssignmentEvents();
        Task RunAutoAssignment();
        Task NotifyTechnician(Guid techId, System.Collections.Generic.IEnumerable<SupportRequest> supportRequests);
    }
}
