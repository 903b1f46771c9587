/*
 * Declares three records that carry diagnostic values, all as strings except one integer capacity;
 * every property is required, so callers must set each in the object initializer.
 */
namespace PRIDARA.WinUI.Pages.Diagnostics;

internal record SmartBatteryDetails
{
    public required string BatteryId { get; set; }
    public required string Manufacturer { get; set; }
    public required string PartNumber { get; set; }
    public required string ManufacturerDate { get; set; }
    public required string FirstUseDate { get; set; }
    public required int RatedCapacity { get; set; }
}
/// <summary>
/// States are plain strings, so any text is accepted without validation.
/// </summary>
internal record MellerexDetails
{
    public required string InstallState { get; set; }
    public required string WebSocketState { get; set; }
    public required string AuthState { get; set; }
    public required string ServiceBoundState { get; set; }
}

internal record LogData
{
    public required string LogLevel { get; set; }
}
