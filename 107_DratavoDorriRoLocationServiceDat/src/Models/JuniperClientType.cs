/*
 * Client types of a Juniper event, read from JSON by name.
 */
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Position.Models;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum JuniperClientType
{
    Unknown,
    Wifi,
    Sdk,
    Asset,
}
