using System;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.DorriRo.ExternalIncident.RestApi.Models;

/// <summary>
/// Request body for creating or updating an activity; whether it creates or updates follows from
/// ActivityReferenceId.
/// </summary>
public sealed class ExternalActivityUpsertRequestWeb
{
    /// <summary>
    /// The activity reference id.
    /// </summary>
    public Guid? ActivityReferenceId { get; set; }
    
    /// <summary>
    /// The activity type.
    /// </summary>
    [Required]
    public required string Type { get; set; }

    /// <summary>
    /// The description of the activity.
    /// </summary>
    [StringLength(2048)]
    public string? Description { get; set; }
    
    /// <summary>
    /// Optional deviceId for agent activities.
    /// </summary>
    public string? DeviceId { get; set; }
}
