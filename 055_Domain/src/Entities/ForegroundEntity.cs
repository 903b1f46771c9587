/*
 * Snapshot with required Title and AppId; ProcessId and ThreadId are optional and default to zero.
 */
using Domain.Abstractions;
using System.Diagnostics.CodeAnalysis;

namespace Domain.Entities;

public record ForegroundEntity : BaseAuditableEntity
{
    #region Initialiser
    public required string Title { get; init; }
    public required string AppId { get; init; }
    public int ProcessId { get; init; }
    public int ThreadId { get; init; }
    #endregion
}
