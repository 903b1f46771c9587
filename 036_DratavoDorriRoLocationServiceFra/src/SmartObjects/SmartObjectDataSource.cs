/*
 * Sources a smart object record can come from, stored as short values 1 to 7, so a default of zero
 * matches no member.
 */
namespace Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjects;

public enum SmartObjectDataSource : short
{
    UserCreated = 1,
    DataProvider = 2,
    DataWarehouse = 3,
    BulkUpload = 4,
    MobiControlWarehouse = 5,
    MobiControlEnterpriseWifi = 6,
    AccessPointService = 7
}
