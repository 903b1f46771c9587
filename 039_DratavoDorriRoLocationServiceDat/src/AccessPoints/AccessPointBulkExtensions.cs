/*
 * Converts access point bulk records between the contract model and the database model, in both
 * directions. Building, floor and position are copied unchanged, and the nested access point goes
 * through its own conversion extensions.
 */
namespace Dratavo.DorriRo.LocationService.Database.Access.AccessPoints;

using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjects;

public static class AccessPointBulkExtensions
{
    public static AccessPointBulkModel ToAccessPointBulkModel(this AccessPointBulkDataModel dataModel)
    {
        ArgumentNullException.ThrowIfNull(dataModel);
        return new AccessPointBulkModel
        {
            BuildingName = dataModel.BuildingName,
            FloorName = dataModel.FloorName,
            AccessPointData = dataModel.AccessPointData.ToAccessPoint(),
            Position = dataModel.Position,
        };
    }

    public static AccessPointBulkDataModel ToAccessPointBulkDataModel(this AccessPointBulkModel bulkModel)
    {
        ArgumentNullException.ThrowIfNull(bulkModel);

        var result = new AccessPointBulkDataModel
        {
            BuildingName = bulkModel.BuildingName,
            FloorName = bulkModel.FloorName,
            AccessPointData = bulkModel.AccessPointData.ToDataModel(),
            Position = bulkModel.Position,
        };

        // Every BSSID of an access point that arrives through this bulk path is tagged as coming
        // from the access point service, replacing whatever source the conversion set.
        result.AccessPointData.BssIds.ForEach(bssId => bssId.SmartObjectDataSource = SmartObjectDataSource.AccessPointService);
        return result;
    }
}
