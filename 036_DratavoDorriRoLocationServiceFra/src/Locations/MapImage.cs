namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

/// <summary>
/// Size and ColorDepth are longs; an image with nothing assigned reports zero for every numeric
/// field and a null name.
/// </summary>
public record MapImage
{
    /// <summary>
    /// The GUID value is used as filename for storing images in the backend and unique image ID in web service
    /// </summary>
    public string? ImageName { get; set; }

    /// <summary>
    /// The size of the image(s) in Bytes.
    /// </summary>
    public long Size { get; set; }

    /// <summary>
    /// Indoor map width.
    /// </summary>
    public double Width { get; set; }

    /// <summary>
    /// Indoor map height.
    /// </summary>
    public double Height { get; set; }

    /// <summary>
    /// The image color depth.
    /// </summary>
    public long ColorDepth { get; set; }

    /// <summary>
    /// Max possible tile resolution used
    /// </summary>
    public long MaxResolution { get; set; }

    /// <summary>
    /// Default tile resolution / zoom level used, created from <see cref="MaxResolution"/>
    /// </summary>
    public long ZoomLevel { get; set; }
}
