/*
 * Adds device counts and the creator and modifier display names to the Floor contract for API
 * output.
 */
using System.Text.Json.Serialization;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.Service.LocationManager.Api.Models;

public record FloorDetails : Floor
{
    /// <summary>
    /// The device counts and names are nullable and may stay unset, while the camera and access
    /// point totals default to zero.
    /// </summary>
    public int? ConnectedDevices { get; set; }
    public int? TotalDevices { get; set; }
    public string? CreatedByName { get; set; }
    public string? ModifiedByName { get; set; }

    public int TotalCameras { get; set; }
    public int TotalAccessPoints { get; set; }
}
