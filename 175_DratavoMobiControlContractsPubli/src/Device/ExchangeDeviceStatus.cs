namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    /// <summary>
    /// The devices statuses that can be returned by the ActiveSyncService
    /// </summary>
    public enum ExchangeDeviceStatus
    {
        Accepted = 0,
        BannedUser = 1,
        BannedPlatform = 2,
        BannedDevice = 3,
        TooManyDevices = 4,
        Unregistered = 5,
        Unconfigured = 6,
        BadState = 7,
        InternalError = 8,
    }
}
