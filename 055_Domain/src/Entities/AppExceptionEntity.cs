/*
 * Holds per-app Usage and Activity flags; the package and app IDs cannot change after creation.
 */
using Domain.Abstractions;

namespace Domain.Entities;

public record AppExceptionEntity : BaseAuditableEntity
{
    public required string PackageId { get; init; }
    public required int AppId { get; init; }
    public required bool Usage { get; set; }
    public required bool Activity { get; set; }
}
