/*
 * Holds a required, settable network identifier string on an auditable record.
 */
namespace Domain.Entities;

public record NetworkEntity : Abstractions.BaseAuditableEntity
{
    public required string NetworkId { get; set; }
}
