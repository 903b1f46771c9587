/*
 * Holds a single Used value, settable after creation, on the auditable base.
 */
using Domain.Abstractions;
using System.Diagnostics.CodeAnalysis;

namespace Domain.Entities;

public record CpuUsageEntity : BaseAuditableEntity
{
    #region unmanaged
    public required long Used { get; set; }
    #endregion
}
