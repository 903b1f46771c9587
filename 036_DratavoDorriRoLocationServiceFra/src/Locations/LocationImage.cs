using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using FluentValidation;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

/// <summary>
///     On-Prem model for standalone floor image
/// </summary>
public record LocationImage : BaseModel, INamedModel
{
    /// <summary>
    ///     Name of the image
    /// </summary>
    public string Name { get; set; }
    /// <summary>
    /// A floor image as a byte array that is a base-64 encoded string when serialized
    /// </summary>
    [JsonConverter(typeof(CustomStringByteArrayConverter))]
    public byte[] Image { get; set; }
    /// <summary>
    /// Field to verify if imageId is configured for floor
    /// </summary>
    [NotMapped]
    public bool? HasConfigured { get; set; }
    /// <summary>
    /// Extension of the image
    /// </summary>
    public string? Extension { get; set; }
    /// <summary>
    /// Image display name for Image Selection Panel
    /// </summary>
    public string? DisplayName { get; set; }
    /// <summary>
    /// Denotes the vendor of the floor image
    /// </summary>
    public LocationImageSourceType OriginSourceType { get; set; }

    /// <summary>
    /// Initializes an instance of the <see cref="LocationImage"/>
    /// </summary>
    public LocationImage()
    {
        // Non-null defaults mean a new instance never holds null for Name or Image, even before
        // any values are assigned.
        Name = string.Empty;
        Image = Array.Empty<byte>();
        // Images count as provider-sourced unless the caller sets another source type.
        OriginSourceType = LocationImageSourceType.DataProvider;
    }
}

/// <summary>
/// Request filter to fetch locationImages
/// </summary>
public sealed class LocationImageRequestFilter
{
    /// <summary>
    /// Number of records per page
    /// </summary>
    public int? RecordCount { get; init; }

    /// <summary>
    /// Records to skip
    /// </summary>
    public int Skip { get; init; }

    /// <summary>
    /// Type of location image filter
    /// </summary>
    public LocationImageConfiguredType? ImageConfiguredType { get; init; }

    /// <summary>
    /// Creates an instance of LocationImageRequestFilter to fetch locationImages
    /// </summary>
    /// <param name="recordCount">Only fetch first n records</param>
    /// <param name="skip">Number of records to skip</param>
    /// <param name="imageConfiguredType">Type of location image to be fetched</param>
    public LocationImageRequestFilter(int? recordCount = default, int? skip = default, LocationImageConfiguredType? imageConfiguredType = default)
    {
        // A null record count is kept as null and not replaced with a number.
        RecordCount = recordCount;
        // A missing skip becomes 0, so paging starts at the first record.
        Skip = skip ?? 0;
        // A missing filter type becomes All, so the ImageConfiguredType property is never null
        // after construction.
        ImageConfiguredType = imageConfiguredType ?? LocationImageConfiguredType.All;
    }
}
