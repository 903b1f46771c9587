namespace Dratavo.DorriRo.LocationService.Integration.AgentService.LiveView;

/// <summary>
/// Provides instructions on how to parse and handle LiveView response based on its data.
/// </summary>
/// <param name="Action">Action to take on the LiveView response and how to notify the LiveView admin.</param>
/// <param name="DeviceList">Optional list of additional devices to be tracked by the LiveView admin.</param>
public record InspectionResult(InspectionAction Action, object? DeviceList = null);
