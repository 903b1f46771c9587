/*
 * Configuration entry keyed by a Guid fixed at creation, with editable Type and Payload strings
 * defaulting to empty.
 */
using Domain.Abstractions;
using System.Diagnostics.CodeAnalysis;

namespace Domain.Entities;

public record ConfigEntity : BaseAuditableEntity
{
    #region Initialiser
    public Guid ConfigId { get; init; }
    #endregion

    #region Managed
    public string Type { get; set; } = "";
    public string Payload { get; set; } = "";
    #endregion
}
