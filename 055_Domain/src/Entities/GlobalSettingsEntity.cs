/*
 * Holds one named setting as a required, init-only string name and value.
 */
namespace Domain.Entities;

public record GlobalSettingsEntity : Abstractions.BaseAuditableEntity
{
    public required string Name { get; init; }
    public required string Value { get; init; }
}
