/*
 * Pairs one access point with the bulk base fields; object initializers must set it.
 */
namespace Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;

public record AccessPointBulkModel : Data.BulkSmartObjectBaseModel
{
    public required AccessPoint AccessPointData { get; set; }
}
