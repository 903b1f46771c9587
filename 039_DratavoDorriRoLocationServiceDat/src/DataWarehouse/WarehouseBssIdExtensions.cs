using Dratavo.DorriRo.LocationService.Database.Access.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjects;
using Dratavo.DorriRo.LocationService.Framework.Core;

namespace Dratavo.DorriRo.LocationService.Database.Access.DataWarehouse;

/// <summary>
/// Contains custom extensions for WarehouseBssId entity. Common and complex converters should be defined here or in a deeper file to reduce compilation steps
/// </summary>
internal static class WarehouseBssIdExtensions
{
    /// <summary>
    /// Extracts core elements of BssIdDataModel from WarehouseBssIdDataModel
    /// </summary>
    /// <param name="model">Data model from data warehouse</param>
    /// <returns>Values from minimum set required for BssIdDataModel</returns>
    public static BssIdDataModel ToBssIdDataModel(this WarehouseBssIdDataModel model)
    {
        // Warehouse rows have no local access point, so AccessPointId stays null and the source is
        // marked as the data warehouse.
        return new BssIdDataModel
               {
                   AccessPointId = null,
                   BssId = model.BSSID,
                   SsId = model.SSID,
                   SmartObjectDataSource = SmartObjectDataSource.DataWarehouse
               };
    }

    /// <summary>
    /// Extracts BssIdInfo object from WarehouseBssIdDataModel model
    /// </summary>
    /// <param name="model">Data model from data warehouse</param>
    /// <returns>BssIdInfo object representation of model</returns>
    public static BssIdInfo ToBssIdInfoModel(this WarehouseBssIdDataModel model)
    {
        // The raw BSSID bytes become a display string here because BssIdInfo is built from the
        // text form.
        var bssId = MacAddressValidator.ConvertToDisplayString(model.BSSID);
        return BssIdInfo.CreateDataWarehouseBssId(bssId, model.SSID);
    }
}
