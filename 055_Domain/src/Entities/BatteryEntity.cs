/*
 * Battery record in which Level stays settable while Health, Plugged and Temperature are fixed at
 * creation.
 */
using Domain.Abstractions;

namespace Domain.Entities;

public record BatteryEntity : BaseAuditableEntity
{
    #region unmanaged

    public required int Level { get; set; }

    public required int Health { get; init; }

    public required int Plugged { get; init; }

    public required int Temperature { get; init; }

    #endregion
}
