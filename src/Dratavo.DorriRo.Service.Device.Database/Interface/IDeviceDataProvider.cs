namespace Dratavo.DorriRo.Service.Device.Database.Interface
{
    /// <summary>
    /// Reads and writes the managed devices of the device database.
    /// </summary>
    public interface IDeviceDataProvider
    {
        /// <summary>Gets the device of that id, or null.</summary>
        Task<DeviceData> GetAsync(string deviceId, CancellationToken cancellationToken = default);

        /// <summary>Inserts the device unless its id is stored already; returns the rows inserted.</summary>
        Task<int> TryInsertAsync(DeviceData value, CancellationToken cancellationToken = default);

        /// <summary>Updates the columns of the device that ignoreColumns does not name.</summary>
        Task UpdateAsync(DeviceData value, DeviceDataColumns ignoreColumns, CancellationToken cancellationToken = default);

        /// <summary>Updates the columns of the device that ignoreColumns does not name.</summary>
        void Update(DeviceData value, DeviceDataColumns ignoreColumns);
    }
}
