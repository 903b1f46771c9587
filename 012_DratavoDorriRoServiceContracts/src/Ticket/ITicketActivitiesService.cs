using Dratavo.Api.Metadata;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Service.Contracts.Activity;
using Dratavo.DorriRo.Service.Contracts.Attachment;

namespace Dratavo.DorriRo.Service.Contracts.Ticket;

/// <summary>
/// The activities and attachments of tickets, as other services add them; ticket "-1" holds
/// activities that belong to no ticket.
/// </summary>
[ServiceClient("ticket")]
[RoutePrefix("")]
public interface ITicketActivitiesService : IBasicConnection
{
    [HttpPost]
    [Route("{ticketId}/activities")]
    Task<ActivityModel> CreateActivity(string ticketId, [FromBody] ActivityModel activity, bool emailNotification, string assumeDeviceId);

    [HttpPost]
    [Route("{ticketId}/attachments")]
    Task<AttachmentModel> UploadAttachment(string ticketId, AttachmentModel attachment, byte[] data, int? parentActivityId, string deviceName = null, string assumeDeviceId = null);
}

/// <summary>
/// Ticket actions a user's rights on a ticket are named by.
/// </summary>
public static class TicketActions
{
    public const string AddAttachment = "AddAttachment";

    public const string EiCreateEditActivity = "EiCreateEditActivity";
}
