/*
 * A coordinate with X, Y, and Z values and an optional unit of measurement, read from JSON.
 */
using System.Text.Json.Serialization;

using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Models;

public record LocationCoordinate
{
    /// <summary>
    /// The unit is nullable and read through a custom enum converter.
    /// </summary>
    [JsonConverter(typeof(CustomUnitEnumConverter))]
    public UnitOfMeasurement? Unit { get; set; }
    public float X { get; set; }
    public float Y { get; set; }
    public float Z { get; set; }
}
