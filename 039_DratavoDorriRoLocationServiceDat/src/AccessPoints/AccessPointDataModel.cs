/*
 * Maps an AccessPoints table row, with its BSSIDs and placements held as child collections linked
 * by AccessPointId.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Dratavo.DorriRo.LocationService.Database.Access.Core;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;

namespace Dratavo.DorriRo.LocationService.Database.Access.AccessPoints;

[Table("AccessPoints")]
public record AccessPointDataModel : BaseDataModel, INamedModel
{
    public string Name { get; set; } = string.Empty;

    public string? Manufacturer { get; set; }

    public string? Model { get; set; }

    /// <summary>
    /// Both collections start empty rather than null on a new instance.
    /// </summary>
    [ForeignKey("AccessPointId")]
    public List<BssIdDataModel> BssIds { get; set; } = [];

    [ForeignKey("AccessPointId")]
    public List<AccessPointPlacementModel> AccessPointPlacementModels { get; set; } = [];

    /// <summary>
    /// Nullable raw bytes; no length or format is enforced here.
    /// </summary>
    public byte[]? BaseMacAddress { get; set; }

    public bool NameModifiedByUser { get; set; }
}
