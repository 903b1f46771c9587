/*
 * Records a reboot time for an instance id; both values are required and init-only.
 */
namespace Domain.Entities;

public record RebootEntity : Abstractions.BaseAuditableEntity
{
    public required long InstanceId { get; init; }
    public required DateTimeOffset RebootTime { get; init; }
}
