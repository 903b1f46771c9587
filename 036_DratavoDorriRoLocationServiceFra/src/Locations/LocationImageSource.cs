using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

/// <summary>
///     Image from floor's building
/// </summary>
public record LocationImageSource : LocationImage
{
    /// <summary>
    ///     Source of the image
    /// </summary>
    public string ImageSource { get; set; }
    /// <summary>
    /// Dimension of image received from datasource
    /// </summary>
    [NotMapped]
    public Dimensions Dimensions { get; set; }

    /// <summary>
    /// Initializes an instance of the <see cref="LocationImageSource"/>
    /// </summary>
    public LocationImageSource()
    {
        // The base constructor runs first, so Name, Image and OriginSourceType already have their
        // defaults when these fields are set.
        ImageSource = string.Empty;
        // Dimensions starts as a new object, so a source always has one even when the data source
        // provided none.
        Dimensions = new();
    }
}
