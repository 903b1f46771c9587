/*
 * Declares the internal store for ticket activities, and every member is asynchronous. Each
 * activity kind (attachment, device capture, inbound and outbound email, note, remote control,
 * snapshot, workbench session) has a create method that takes the acting user and ticket id and
 * returns the model type it was given. Inbound email, note, outbound email and snapshot also have
 * update methods. Reads go by ticket and activity id or by Guid reference ids, and bulk members
 * delete activities, set sync status and try to take a per-ticket sync lock.
 */
namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers;

using System.Collections.Generic;
using System.Threading.Tasks;

using Dratavo.DorriRo.Service.Contracts.Activity;
using Dratavo.DorriRo.Service.Ticket.Model;

internal interface ITicketActivityProvider
{
    Task<IEnumerable<ActivityEntity>> GetActivity(int? ticketId, int? activityId);

    Task<IEnumerable<ActivityEntity>> GetActivitiesByReferenceIds(IEnumerable<Guid> activityIds, int? ticketId = null);

    /// <summary>
    /// The user id is nullable here, as it is for device capture and remote control; the other
    /// creators require it.
    /// </summary>
    Task<AttachmentActivityModel> CreateActivityAttachment(Guid? userId, int ticketId, AttachmentActivityModel attachment);

    Task<DeviceCaptureActivityModel> CreateActivityDeviceCapture(Guid? userId, int ticketId, DeviceCaptureActivityModel dc);

    Task<InboundEmailActivityModel> CreateActivityInboundEmail(Guid userId, int ticketId, InboundEmailActivityModel ie);

    Task<InboundEmailActivityModel> UpdateActivityInboundEmail(Guid userId, int ticketId, InboundEmailActivityModel ie);

    Task<NoteActivityModel> CreateActivityNote(Guid userId, int ticketId, NoteActivityModel note);

    Task<NoteActivityModel> UpdateActivityNote(Guid userId, int ticketId, NoteActivityModel note);

    Task<OutboundEmailActivityModel> CreateActivityOutboundEmail(Guid userId, int ticketId, OutboundEmailActivityModel oe);

    /// <summary>
    /// Unlike the other update methods, this one takes no ticket id.
    /// </summary>
    Task<OutboundEmailActivityModel> UpdateActivityOutboundEmail(Guid userId, OutboundEmailActivityModel oe);

    Task<RemoteControlActivityModel> CreateActivityDeviceRemoteControl(Guid? userId, int ticketId, RemoteControlActivityModel rc);

    Task<SnapshotActivityModel> CreateActivityDeviceSnapshot(Guid userId, int ticketId, SnapshotActivityModel ss);

    Task<SnapshotActivityModel> UpdateActivityDeviceSnapshot(Guid userId, int ticketId, SnapshotActivityModel ss);

    Task<WorkbenchSessionActivityModel> CreateActivityWorkbenchSession(Guid userId, int ticketId, WorkbenchSessionActivityModel wb);

    Task<ActivityModel> UpdateActivityDescription(Guid userId, ActivityModel activity);

    Task<int> DeleteActivities(Guid userId, IEnumerable<int> activityIds);

    Task<int> UpdateActivitySyncStatus(IEnumerable<Guid> activityIds, SyncStatus syncStatus);

    Task<bool> AcquireTicketSyncLock(int ticketId);
}
