namespace Dratavo.DorriRo.Service.Device.Database.Interface
{
    /// <summary>
    /// A device the device server does not manage, known by the name a user gave it.
    /// </summary>
    public class UnmanagedDeviceData
    {
        public string DeviceId { get; set; }

        public string DeviceName { get; set; }
    }

    /// <summary>
    /// Reads and writes the unmanaged devices of the device database.
    /// </summary>
    public interface IUnmanagedDeviceDataProvider
    {
        void Insert(UnmanagedDeviceData value);

        IEnumerable<UnmanagedDeviceData> GetByDeviceId(string deviceId);
    }
}
