namespace Dratavo.DorriRo.LocationService.Database.Access.DataWarehouse;

/// <summary>
/// Stored-procedure access to the warehouse's offline positions; the repository hands each call on unchanged.
/// </summary>
internal interface ILiveViewPositionDataProvider : ILiveViewPositionRepository
{
}
