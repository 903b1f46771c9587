/*
 * Holds one device's latitude, longitude and last update time.
 */
namespace Dratavo.Insight.DeviceAnalysis.Lib.Services.FindDevice;

internal record DeviceCoordinate(DateTime LastUpdated, decimal Latitude, decimal Longitude, string McDeviceId);
