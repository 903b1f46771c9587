/*
 * Audited snapshot of internal and external storage totals and free space, held as required long
 * values.
 */
using Domain.Abstractions;

namespace Domain.Entities;

public record StorageUsageEntity : BaseAuditableEntity
{
    public required long InternalTotal { get; set; }

    public required long InternalFree { get; set; }

    public required long ExternalTotal { get; set; }

    public required long ExternalFree { get; set; }
}
