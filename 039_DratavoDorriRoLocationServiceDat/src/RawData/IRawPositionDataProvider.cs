namespace Dratavo.DorriRo.LocationService.Database.Access.RawData;

/// <summary>
/// Stored-procedure access to the raw position tables; the repository hands each call on unchanged.
/// </summary>
internal interface IRawPositionDataProvider : IRawPositionRepository
{
}
