/*
 * Carries one bulk update entry: the database operation to apply and optional camera or access
 * point placement data.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;

namespace Dratavo.DorriRo.Service.LocationManager.Api.Models;

public record SmartObjectBulkUpdateDetails : BaseModel
{
    public DbOperationType Operation { get; set; }
    public CameraPlacementModel? CameraPlacement { get; set; }
    public AccessPointPlacementModel? AccessPointPlacement { get; set; }
}
