namespace Dratavo.DorriRo.Service.Device.Database.Interface
{
    /// <summary>
    /// A managed device as the device database keeps it: the service's device id with the device
    /// server's connection and device id, and the time of the last check-in sent to it.
    /// </summary>
    public class DeviceData
    {
        public string DeviceId { get; set; }

        public string DeviceName { get; set; }

        public string Family { get; set; }

        public int? McConnectionId { get; set; }

        public string McDeviceId { get; set; }

        public DateTime? LastCheckIn { get; set; }
    }

    /// <summary>
    /// The columns of <see cref="DeviceData"/> an update leaves as they are.
    /// </summary>
    [Flags]
    public enum DeviceDataColumns
    {
        None = 0,
        DeviceName = 1,
        Family = 2,
        McConnectionId = 4,
        McDeviceId = 8,
        LastCheckIn = 16,
    }
}
