/*
 * Holds device state for a start time; every property is required, and as a record two instances
 * with equal values compare equal.
 */
namespace Application.Features.OI.Cook;

public record DeviceData
{
    public required long StartTime { get; set; }
    public required int Level { get; set; }
    public required int ChargeType { get; set; }
    public required int Temperature { get; set; }
    public required int ChargePattern { get; set; }
    public required ChargeCycle ChargeCycle { get; set; }
    public required int BatteryHealth { get; set; }
    public required long FreeStorage { get; set; }
    public required long RoamingDuration { get; set; }
}
