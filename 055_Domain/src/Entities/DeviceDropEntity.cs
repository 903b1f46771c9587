/*
 * Declares no members of its own, so it carries only the base record's data.
 */
using Domain.Abstractions;
using System.Diagnostics.CodeAnalysis;

namespace Domain.Entities;

public record DeviceDropEntity : BaseAuditableEntity
{
    #region Managed
    #endregion

    #region Unmanaged
    #endregion
}
