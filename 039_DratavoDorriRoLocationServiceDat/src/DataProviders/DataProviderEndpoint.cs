/*
 * Maps one public URL per pair of service instance and data provider type; the composite primary
 * key allows at most one row for each pair.
 */
using Microsoft.EntityFrameworkCore;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.Database.Access.DataProviders;

[PrimaryKey(nameof(ServiceInstanceId), nameof(DataProviderTypeId))]
// Composite Keys: https://learn.microsoft.com/en-us/ef/core/modeling/primary-keys?tabs=data-annotations#composite-keys
public record DataProviderEndpoint
{
    public int ServiceInstanceId { get; set; }
    public DataProviderType DataProviderTypeId { get; set; }
    /// <summary>
    /// Starts as an empty string, so it is not null before a URL is assigned.
    /// </summary>
    public string PublicUrl { get; set; } = string.Empty;
}
