using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

/// <summary>
/// Available building types.
/// </summary>
public enum BuildingType : short
{
    /// <summary>
    /// Office.
    /// </summary>
    Office = 1,

    /// <summary>
    /// Factory.
    /// </summary>
    Factory,

    /// <summary>
    /// Warehouse.
    /// </summary>
    Warehouse,

    /// <summary>
    /// Distribution center.
    /// </summary>
    DistributionCenter,

    /// <summary>
    /// Retail store.
    /// </summary>
    RetailStore,

    /// <summary>
    /// Hospital.
    /// </summary>
    Hospital,

    /// <summary>
    /// Airport.
    /// </summary>
    Airport,

    /// <summary>
    /// Construction site.
    /// </summary>
    ConstructionSite
}
