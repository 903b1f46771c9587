namespace Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;

/// <summary>
/// The data provider deletion result.
/// </summary>
/// <param name="DeletionSuccess">If the deletion was successful.</param>
/// <param name="DeletedLocationIds">All the locations which were deleted from the DB.</param>
public record DataProviderDeletionResult(bool DeletionSuccess, Guid[] DeletedLocationIds);
