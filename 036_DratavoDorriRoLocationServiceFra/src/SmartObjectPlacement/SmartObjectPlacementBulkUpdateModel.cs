using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;

/// <summary>
/// Bulk update data model for the <see cref="SmartObjectPlacementModel"/>.
/// </summary>
public record SmartObjectPlacementBulkUpdateModel
{
    /// <summary>
    /// Gets or sets the related smart object placement.
    /// </summary>
    public required SmartObjectPlacementModel Placement { get; set; }

    /// <summary>
    /// Gets or sets the operation type.
    /// </summary>
    public DbOperationType Operation { get; set; }
}
