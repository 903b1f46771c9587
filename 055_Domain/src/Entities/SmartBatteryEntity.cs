/*
 * Audited reading of one smart battery, identified by package name, battery id and slot, with
 * charge, capacity and cycle count all required.
 */
using Domain.Abstractions;

namespace Domain.Entities;

public record SmartBatteryEntity : BaseAuditableEntity
{
    public required string PackageName { get; set; }

    public required string BatteryId { get; set; }

    public required int Slot { get; set; }

    public required int CurrentCharge { get; set; }

    public required int CurrentCapacity { get; set; }

    public required int CycleCount { get; set; }
}
