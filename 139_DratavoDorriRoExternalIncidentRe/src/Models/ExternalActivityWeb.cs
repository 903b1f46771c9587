using System;
using Dratavo.DorriRo.Service.Ticket.Model;

namespace Dratavo.DorriRo.ExternalIncident.RestApi.Models;

/// <summary>
/// Activity as returned to callers, including audit fields and sync status. Required members must
/// be set on construction; UpdateDate and CreationUserPublicId stay null when absent.
/// </summary>
public sealed class ExternalActivityWeb
{
    /// <summary>
    /// A GUID created by DorriRo to uniquely identify the activity
    /// </summary>
    public required Guid ReferenceId { get; set; }
    
    /// <summary>
    /// The activity type
    /// </summary>
    public required string ActivityType { get; set; }

    /// <summary>
    /// A detailed description of or information about the activity
    /// </summary>
    public required string Description { get; set; }

    /// <summary>
    /// Activity related entity details.
    /// </summary>
    public required IActivityEntityDetails Details { get; set; }

    /// <summary>
    /// A DorriRo user name who created/updated the activity.
    /// </summary>
    public required string ExternalUserId { get; set; }

    /// <summary>
    /// The date and time when the activity was created.
    /// </summary>
    public required DateTime CreationDate { get; set; }

    /// <summary>
    /// A GUID that identifies the public user who created/updated the activity.
    /// </summary>
    public Guid? CreationUserPublicId { get; set; }
    
    /// <summary>
    /// The Created By information
    /// </summary>
    public required string CreatedBy { get; set; }

    /// <summary>
    /// The Updated By information
    /// </summary>
    public required string UpdatedBy { get; set; }
    
    /// <summary>
    /// The date the activity was updated
    /// </summary>
    public DateTime? UpdateDate { get; set; }

    /// <summary>
    /// The Sync Status for this activity.
    /// </summary>
    public required SyncStatus SyncStatus { get; set; }
}
