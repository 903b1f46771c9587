/*
 * Zone fields without geometry. The converter reads and writes these as the Feature "properties"
 * object. Color has a fixed non-zero default.
 */
using System.ComponentModel.DataAnnotations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.GpsZones;

/// <summary>
/// GpsZoneBasic without geometry data
/// </summary>
public record GpsZoneBasic : BaseModel, INamedModel
{
    [Required] public string Name         { get; set; } = string.Empty;
    [Required] public int    McInstanceId { get; set; }
    [Required] public int    Color        { get; set; } = 0x4074CCFF;
    [Required] public string Area         { get; set; } = string.Empty;
}
