using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;

namespace Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Interfaces;

/// <summary>
/// CancelAutoAssignmentTimeout and OnTechnicianAvailable return void, so callers can neither await
/// the work they start nor observe its failures. All other members return Task, except
/// GotAutoAssignmentEvents. That synchronous check comes before RunAutoAssignment, so an HTTP
/// trigger can skip the run when it returns false.
/// </summary>
public interface ISupportRequestAutoAssignmentService
{
    /// <summary>
    /// Requests a support technician to the support request.
    /// NOTE: The support request is expected to reflect the latest state once this method returns.
    /// </summary>
    /// <param name="supportRequest">The support request</param>
    Task HandleAutoAssignmentRequest(SupportRequest supportRequest);

    /// <summary>
    /// Cancels the timeout for the pending assignment on the support request.
    /// </summary>
    /// <param name="supportRequest">The support request to cancel</param>
    void CancelAutoAssignmentTimeout(SupportRequest supportRequest);

    /// <summary>
    /// OnQueueChangedEvent handles auto assignment when the technicians are available
    /// and the queue become active.
    /// </summary>
    Task OnQueueChangedEvent(int queueId);

    /// <summary>
    /// OnTechnicianAvailableEvent handles auto assignment when technicians become available.
    /// </summary>
    void OnTechnicianAvailable();

    /// <summary>
    /// OnTechnicianUnavailableEvent handles re auto assignment of assigned requests when unavailable.
    /// </summary>
    /// <param name="userId">The technician Id</param>
    Task OnTechnicianUnavailable(Guid userId);

    /// <summary>
    /// GotAutoAssignmentEvents allows check if there are auto assignment events to run (for HTTP trigger).
    /// </summary>
    /// <returns>true if there are auto assignment events to trigger.</returns>
    bool GotAutoAssignmentEvents();

    /// <summary>
    /// RunAutoAssignment is triggered from HTTP after running ScheduleAutoAssignmentTimer.
    /// </summary>
    Task RunAutoAssignment();

    /// <summary>
    /// NotifyTechnician notifies technician on support request creation and when there is no technician available.
    /// </summary>
    Task NotifyTechnician(Guid techId, IEnumerable<SupportRequest> supportRequests);
}
