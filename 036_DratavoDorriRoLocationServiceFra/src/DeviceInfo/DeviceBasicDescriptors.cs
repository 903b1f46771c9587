namespace Dratavo.DorriRo.LocationService.Framework.Contracts.DeviceInfo;

/// <summary>
///     Key device attributes used for identifying the device.
/// </summary>
/// <param name="McDeviceId">The device id as tracked by the MobiControl client. This value is unique only for the client tenant.</param>
/// <param name="DeviceName">The device name as displayed in the MobiControl client console.</param>
public record DeviceBasicDescriptors(string McDeviceId, string DeviceName);
