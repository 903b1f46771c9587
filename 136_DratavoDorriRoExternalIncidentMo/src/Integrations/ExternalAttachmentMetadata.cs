/*
 * Immutable record of an external attachment's id, file name, size in bytes and content type, each
 * required at initialization.
 */
namespace Dratavo.DorriRo.ExternalIncident.Model.Integrations;

public sealed record ExternalAttachmentMetadata
{
    public required string ExternalAttachmentId { get; init; }

    public required string FileName { get; init; }

    public required long SizeBytes { get; init; }

    public required string ContentType { get; init; }
}
