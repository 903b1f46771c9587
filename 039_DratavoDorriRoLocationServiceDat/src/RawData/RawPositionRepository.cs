/*
 * Exposes raw position storage by passing each call straight to the injected data provider, adding
 * no checks, caching or changes to arguments. Every return value, exception and cancellation comes
 * from the provider unchanged.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;

namespace Dratavo.DorriRo.LocationService.Database.Access.RawData;

internal sealed class RawPositionRepository : IRawPositionRepository
{
	/// <summary>
	/// The provider does all database work, so any behaviour change belongs there.
	/// </summary>
	private readonly IRawPositionDataProvider _dataProvider;

    public RawPositionRepository(IRawPositionDataProvider dataProvider)
	{
		_dataProvider = dataProvider;
    }

    public Task<ICollection<RawManagedDeviceData>> GetBulkOfflineRawData(
		int mcInstanceId,
		IEnumerable<int> deviceIds,
		DateTime startTime,
		DateTime endTime,
		CancellationToken token = default)
		=> _dataProvider.GetBulkOfflineRawData(mcInstanceId, deviceIds, startTime, endTime, token);

	public Task<ICollection<RawManagedDeviceData>> GetOfflineRawData(
		int mcInstanceId,
		IEnumerable<int> deviceIds,
		DateTime toDate,
		CancellationToken token = default)
		=> _dataProvider.GetOfflineRawData(mcInstanceId, deviceIds, toDate, token);

	/// <summary>
	/// Records of an unsupported subtype make the provider throw before it writes anything.
	/// </summary>
	public Task InsertRawDeviceData(IEnumerable<RawDeviceData> data, CancellationToken token = default)
		=> _dataProvider.InsertRawDeviceData(data, token);

	/// <summary>
	/// Returns null when no row matches. The overload below returns a collection filtered by floor.
	/// </summary>
	public Task<RawManagedDeviceData?> GetRawData(
		int deviceId,
		int mcInstanceId,
		DateTime fromDate,
		DateTime toDate,
		CancellationToken token = default)
		=> _dataProvider.GetRawData(deviceId, mcInstanceId, fromDate, toDate, token);

	public Task<ICollection<RawManagedDeviceData>> GetRawData(
		Guid floorId,
		int deviceId,
		int mcInstanceId,
		DateTime fromDate,
		DateTime toDate,
		CancellationToken token = default)
		=> _dataProvider.GetRawData(floorId, deviceId, mcInstanceId, fromDate, toDate, token);

	public Task<int> DeleteExpiredRawManagedData(int intervalSeconds, int pointsToKeep, CancellationToken token = default)
		=> _dataProvider.DeleteExpiredRawManagedData(intervalSeconds, pointsToKeep, token);

	public Task<int> DeleteExpiredRawUnmanagedData(int intervalSeconds, int pointsToKeep, CancellationToken token = default)
		=> _dataProvider.DeleteExpiredRawUnmanagedData(intervalSeconds, pointsToKeep, token);

	public Task<int> CompressManagedData(
		double decimationLimit,
		int decimationPointsToKeep,
		double decimationTimeLimit,
		int decimationFactor,
		int medianFilterWindowSize,
		IEnumerable<double> linearFilterWeights,
		CancellationToken token = default)
		=> _dataProvider.CompressManagedData(decimationLimit, decimationPointsToKeep, decimationTimeLimit, decimationFactor, medianFilterWindowSize, linearFilterWeights, token);

	/// <summary>
	/// Angles outside 1 to 179 return 0 and leave the data unchanged.
	/// </summary>
	public Task<int> CompressUnmanagedData(int intervalSeconds, int angle, CancellationToken token = default)
		=> _dataProvider.CompressUnmanagedData(intervalSeconds, angle, token);
}
