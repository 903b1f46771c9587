using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location.Responses;

/// <summary>
/// This is a flat, internal copy of a map. Each property points to the nested map field it mirrors,
/// for example the cube dimensions and the calibration origin X/Y stored as OffsetX/OffsetY. Unlike
/// the public response records, its properties use set rather than init, so they can be filled in
/// or changed after the record is built.
/// </summary>
internal record CiscoMap
{
    /// <inheritdoc cref="Map.Name" />
    public string Name { get; set; } = string.Empty;

    /// <inheritdoc cref="Map.Source" />
    public string Source { get; set; } = string.Empty;

    /// <inheritdoc cref="Map.ZoomLevel" />
    public int ZoomLevel { get; set; }

    /// <inheritdoc cref="Map.MaxDimension" />
    public int MaxDimension { get; set; }

    /// <inheritdoc cref="Map.MaxResolution" />
    public int MaxResolution { get; set; }

    /// <inheritdoc cref="Map.Image.Path" />
    public string ImagePath { get; set; } = string.Empty;

    /// <inheritdoc cref="Map.Image.MimeType" />
    public string MimeType { get; set; } = string.Empty;

    /// <inheritdoc cref="Map.Id" />
    public string MongoId { get; set; } = string.Empty;

    /// <inheritdoc cref="Map.Image.Width" />
    public int ImageWidth { get; set; }

    /// <inheritdoc cref="Map.Image.Height" />
    public int ImageHeight { get; set; }

    /// <inheritdoc cref="Map.Features.Cube.Length" />
    public double Length { get; set; }

    /// <inheritdoc cref="Map.Features.Cube.Width" />
    public double Width { get; set; }

    /// <inheritdoc cref="Map.Features.Cube.Height" />
    public double Height { get; set; }

    /// <inheritdoc cref="Map.Features.Cube.Unit" />
    public string Unit { get; set; } = string.Empty;

    /// <inheritdoc cref="Map.Calibration.Origin.Cordinate.X" />
    public double OffsetX { get; set; }

    /// <inheritdoc cref="Map.Calibration.Origin.Cordinate.Y" />
    public double OffsetY { get; set; }
}
