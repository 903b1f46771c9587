/*
 * Stores a required, settable process id as an int.
 */
namespace Domain.Entities;

public record ProcessIdEntity : Abstractions.BaseAuditableEntity
{
    public required int processId { get; set; }
}
