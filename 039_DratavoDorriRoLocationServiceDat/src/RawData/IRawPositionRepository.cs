using Dratavo.DorriRo.LocationService.Framework.Contracts;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;

namespace Dratavo.DorriRo.LocationService.Database.Access.RawData;

/// <summary>
/// Operations handling for the raw position table.
/// </summary>
public interface IRawPositionRepository
{
    /// <summary>
    /// Gets the raw position data within the time range for the device at any floor.
    /// </summary>
    /// <param name="deviceId">The device id.</param>
    /// <param name="mcInstanceId">The mc instance id.</param>
    /// <param name="fromDate">Time range start.</param>
    /// <param name="toDate">Time range end.</param>
    /// <param name="token">Cancellation Token.</param>
    /// <returns>A list of the raw position view for the device.</returns>
    Task<RawManagedDeviceData> GetRawData(int deviceId, int mcInstanceId, DateTime fromDate, DateTime toDate, CancellationToken token = default);

    /// <summary>
    /// Gets the raw position data within the time range for the device at the passed floor.
    /// </summary>
    /// <param name="floorId">The floor id.</param>
    /// <param name="deviceId">The device id.</param>
    /// <param name="mcInstanceId">The mc instance id.</param>
    /// <param name="fromDate">Time range start.</param>
    /// <param name="toDate">Time range end.</param>
    /// <param name="token">Cancellation Token.</param>
    /// <returns>A list of the raw position view for the device.</returns>
    Task<ICollection<RawManagedDeviceData>> GetRawData(Guid floorId, int deviceId, int mcInstanceId, DateTime fromDate, DateTime toDate, CancellationToken token = default);

    /// <summary>
    /// Gets the raw offline position data within the time range.
    /// </summary>
    /// <param name="mcInstanceId">The mc instance id.</param>
    /// <param name="deviceIds">The device ids collection.</param>
    /// <param name="startTime">Time range start.</param>
    /// <param name="endTime">Time range end.</param>
    /// <param name="token">Cancellation Token.</param>
    /// <returns>A bulk list of the raw position view for the device.</returns>
    Task<ICollection<RawManagedDeviceData>> GetBulkOfflineRawData(int mcInstanceId, IEnumerable<int> deviceIds, DateTime startTime, DateTime endTime, CancellationToken token = default);

    /// <summary>
    /// Gets the raw offline position data within the time range.
    /// </summary>
    /// <param name="mcInstanceId">The mc instance id.</param>
    /// <param name="deviceIds">The device ids collection.</param>
    /// <param name="toDate">Time range start at most to now.</param>
    /// <param name="token">Cancellation Token.</param>
    /// <returns>A bulk list of the raw position view for the device.</returns>
    Task<ICollection<RawManagedDeviceData>> GetOfflineRawData(int mcInstanceId, IEnumerable<int> deviceIds, DateTime toDate, CancellationToken token = default);

    /// <summary>
    /// Inserts the data into the raw disposition data.
    /// </summary>
    /// <param name="data">The Raw device data.</param>
    /// <param name="token">Cancellation Token.</param>
    /// <returns>Task.</returns>
    Task InsertRawDeviceData(IEnumerable<RawDeviceData> data, CancellationToken token = default);

    /// <summary>
    /// Clears out managed raw data outside provided time interval in seconds, i.e. entries that were last updated before the interval expires.
    /// Always keeps the specified number of most recent points.
    /// </summary>
    /// <param name="intervalSeconds">Time interval in seconds before data is considered expired.</param>
    /// <param name="token">The cancellation token.</param>
    /// <param name="pointsToKeep">Minimum number of values to keep.</param>
    /// <returns>The number of deleted raw managed data rows.</returns>
    Task<int> DeleteExpiredRawManagedData(int intervalSeconds, int pointsToKeep, CancellationToken token = default);

    /// <summary>
    /// Clears out unmanaged raw data outside provided time interval in seconds, i.e. entries that were last updated before the interval expires.
    /// Always keeps the specified number of most recent points.
    /// </summary>
    /// <param name="intervalSeconds">Time interval in seconds before data is considered expired.</param>
    /// <param name="token">The cancellation token.</param>
    /// <param name="pointsToKeep">Minimum number of values to keep.</param>
    /// <returns>The number of deleted raw unmanaged data rows.</returns>
    Task<int> DeleteExpiredRawUnmanagedData(int intervalSeconds, int pointsToKeep, CancellationToken token = default);

    /// <summary>
    /// Compresses the managed raw data based on the given parameters.
    /// </summary>
    /// <param name="decimationLimit">The max amount of points for decimation.</param>
    /// <param name="decimationPointsToKeep">The number of points to keep before the filter is applied.</param>
    /// <param name="decimationTimeLimit">The time limit for decimation.</param>
    /// <param name="decimationFactor">The decimation factor to apply to the data (every X).</param>
    /// <param name="medianFilterWindowSize">The window size for the median filter.</param>
    /// <param name="linearFilterWeights">The weights for the linear filter.</param>
    /// <param name="token">The cancellation token.</param>
    /// <returns>The number of deleted raw unmanaged data rows.</returns>
    Task<int> CompressManagedData(double decimationLimit, int decimationPointsToKeep, double decimationTimeLimit, int decimationFactor, int medianFilterWindowSize, IEnumerable<double> linearFilterWeights, CancellationToken token = default);

    /// <summary>
    /// Compresses the unmanaged raw data based on the raw value and timestamp.
    /// </summary>
    /// <param name="intervalSeconds">Time interval in seconds after which timestamp is ignored for duplicate measurements.</param>
    /// <param name="angle">The angle in degrees (360 / number of quadrants).</param>
    /// <param name="token">The cancellation token.</param>
    /// <returns>The number of deleted raw unmanaged data rows.</returns>            
    Task<int> CompressUnmanagedData(int intervalSeconds, int angle, CancellationToken token = default);
}
