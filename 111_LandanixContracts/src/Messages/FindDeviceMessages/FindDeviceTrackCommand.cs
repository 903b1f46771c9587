namespace Landanix.Contracts.Messages.FindDeviceMessages;

/// <summary>
/// Command of a track message ("cmd"), numbered as the device agent sends them: 0 with the device
/// information it reports, 3 with a location.
/// </summary>
public enum FindDeviceTrackCommand
{
    SendInfoApp = 0,
    DevTrackGetLocationPing = 3,
    HuntLocation = DevTrackGetLocationPing
}
