/*
 * Holds required Total and Free memory figures as settable longs.
 */
namespace Domain.Entities;

public record RamUsageEntity : Abstractions.BaseAuditableEntity
{
    public required long Total  { get; set; }
    public required long Free { get; set; }
}
