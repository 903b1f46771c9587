/*
 * Holds one wireless floor map as received from the Cisco cloud. Its settable properties let a
 * deserializer fill it in place. Strings start empty rather than null, and numbers are zero when
 * the input leaves them out. Length, Width, Height and the offsets are measured in Unit, while
 * ImageWidth and ImageHeight are in pixels, so mapping between the two needs both sets.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location.Responses;

/// <summary>
/// Representation of wireless map received from Cisco cloud
/// </summary>
internal record CiscoMap
{
    /// <summary>
    /// Map name
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Possible values:
    /// DNAC
    /// CMX
    /// DEVICE
    /// </summary>
    public string Source {get; set; } = string.Empty;

    /// <summary>
    /// Map detail level
    /// <br/>
    /// e.g. 11 level of zoom
    /// </summary>
    public int ZoomLevel { get; set; }

    /// <summary>
    /// Its meaning is not given beyond its name; like the other ints it reads 0 when absent, so
    /// zero may mean unset.
    /// </summary>
    public int MaxDimension { get; set; }

    /// <summary>
    /// Like MaxDimension, this is a plain int whose zero default cannot be told apart from a value
    /// actually received.
    /// </summary>
    public int MaxResolution { get; set; }

    /// <summary>
    /// Cisco image id to download the map image
    /// </summary>
    public string ImagePath { get; set; } = string.Empty;

    /// <summary>
    /// Expected mime type to verify the image when downloaded
    /// </summary>
    public string MimeType { get; set; } = string.Empty;

    /// <summary>
    /// Use in http request <br/>
    /// e.g. mapId=[0]
    /// </summary>
    public string MongoId { get; set; } = string.Empty;

    /// <summary>
    /// Width in pixels
    /// </summary>
    public int ImageWidth { get; set; }

    /// <summary>
    /// Height in pixels
    /// </summary>
    public int ImageHeight { get; set; }

    /// <summary>
    /// Length of map in <see cref="Unit"/>
    /// </summary>
    public double Length { get; set; }

    /// <summary>
    /// Width of map in <see cref="Unit"/>
    /// </summary>
    public double Width { get; set; }

    /// <summary>
    /// Height of map in <see cref="Unit"/>
    /// </summary>
    public double Height { get; set; }

    /// <summary>
    /// Possible values:<br/>
    /// Meters <br/>
    /// Feet
    /// </summary>
    public string Unit { get; set; } = string.Empty;

    /// <summary>
    /// Offset from Left in <see cref="Unit"/>
    /// </summary>
    public double OffsetX { get; set; }

    /// <summary>
    /// Offset from Top in <see cref="Unit"/>
    /// </summary>
    public double OffsetY { get; set; }
}
