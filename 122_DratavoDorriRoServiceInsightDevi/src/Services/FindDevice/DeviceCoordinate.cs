namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

/// <summary>
/// Device coordinates
/// </summary>
internal record DeviceCoordinate(DateTime LastUpdated, decimal Latitude, decimal Longitude, string McDeviceId);
