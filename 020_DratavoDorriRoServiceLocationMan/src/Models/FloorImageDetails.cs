/*
 * Describes a floor image by name, width, height and URL, with both strings starting empty.
 */
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.LocationManager.Api.Models;

public record FloorImageDetails
{
    public string Name { get; set; } = string.Empty;

    public double Width { get; set; }

    public double Height { get; set; }

    public string Url { get; set; } = string.Empty;
}
