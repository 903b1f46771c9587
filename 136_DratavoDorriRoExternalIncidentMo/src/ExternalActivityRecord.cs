using Dratavo.DorriRo.ExternalIncident.Model.Integrations;

namespace Dratavo.DorriRo.ExternalIncident.Model;

/// <summary>
/// Represents a record of an external activity.
/// </summary>
public sealed record ExternalActivityRecord
{
    /// <summary>
    /// The correlation ID of the activity record.
    /// </summary>
    public required string CorrelationId { get; init; }

    /// <summary>
    /// The description of the external activity.
    /// </summary>
    public required string Description { get; init; }

    /// <summary>
    /// The value indicating whether the activity has an external attachment.
    /// </summary>
    public bool HasAttachment { get; init; }

    /// <summary>
    /// The generated ID of which the external system registers the activity.
    /// </summary>
    public string? ExternalSysId { get; init; }

    /// <summary>
    /// The attachment that will be synced.
    /// </summary>
    public ExternalAttachmentMetadata? Attachment { get; set; }
}
