/*
 * Adds creation and update timestamps, as offsets, to every auditable entity.
 */
namespace Domain.Abstractions;

public abstract record BaseAuditableEntity : BaseEntity
{
    public DateTimeOffset CreatedAt { get; set; }

    public DateTimeOffset UpdatedAt { get; set; }
}
