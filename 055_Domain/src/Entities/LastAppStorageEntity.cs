/*
 * Records a package's app storage size; AppStorage is optional and defaults to 0.
 */
namespace Domain.Entities;

public record LastAppStorageEntity : Abstractions.BaseAuditableEntity
{
    public required string PackageName { get; init; }
    public long AppStorage { get; init; }
}
