/*
 * Holds one access point as a named model: manufacturer, model, base MAC address, a list of BSSID
 * entries, a user-edited-name flag and its placement model.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;

public record AccessPoint: BaseModel, INamedModel
{
    /// <summary>
    /// Defaults to empty rather than null, unlike Manufacturer, Model and BaseMacAddress.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    public string Manufacturer { get; set; }

    public string Model { get; set; }

    public List<BssIdInfo> BssIds { get; set; } = new();

    public string BaseMacAddress { get; set; }

    public bool NameModifiedByUser { get; set; }

    public AccessPointPlacementModel AccessPointPlacementModel { get; set; }
}
