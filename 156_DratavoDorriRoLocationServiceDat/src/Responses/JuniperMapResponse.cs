/*
 * Holds a floor map as deserialized from JSON: pixel and metre sizes, scale, image URLs, origin,
 * map/site/org GUIDs and timestamps. It implements IJuniperLocationResponse by fixing Level to
 * Floor and aliasing Id to MapId. ToMapElement builds image and metre-based details, runs them
 * through ConvertToInternalUom, and wraps them in a MapElement. The element's Id and OutgoingId
 * are built the same way JuniperClient builds IncomingId and OutgoingId, so clients can be matched
 * to their map.
 */
using System;
using System.Text.Json.Serialization;

using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Framework.Core;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location.Responses;

internal sealed class JuniperMapResponse : IJuniperLocationResponse
{
    [JsonPropertyName("name")]
    public string Name
    {
        get;
        init;
    } = string.Empty;

    [JsonPropertyName("type")]
    public string MapType
    {
        get;
        init;
    } = string.Empty;

    [JsonPropertyName("width")]
    public int Width
    {
        get;
        init;
    }

    [JsonPropertyName("height")]
    public int Height
    {
        get;
        init;
    }

    [JsonPropertyName("width_m")]
    public double WidthInMeters
    {
        get;
        init;
    }

    [JsonPropertyName("height_m")]
    public double HeightInMeters
    {
        get;
        init;
    }

    [JsonPropertyName("ppm")]
    public double PixelsPerMeter
    {
        get;
        init;
    }

    [JsonPropertyName("url")]
    public string Url
    {
        get;
        init;
    } = string.Empty;

    [JsonPropertyName("thumbnail_url")]
    public string ThumbnailUrl
    {
        get;
        init;
    } = string.Empty;

    [JsonPropertyName("origin_x")]
    public float OriginX
    {
        get;
        init;
    }

    [JsonPropertyName("origin_y")]
    public float OriginY
    {
        get;
        init;
    }

    /// <summary>
    /// Computed rather than read from the payload, and JsonIgnore keeps both members out of
    /// serialization.
    /// </summary>
    [JsonIgnore]
    public MapElementLevel Level => MapElementLevel.Floor;

    [JsonIgnore]
    public Guid Id => MapId;

    [JsonPropertyName("id")]
    public Guid MapId
    {
        get;
        init;
    }

    [JsonPropertyName("site_id")]
    public Guid SiteId
    {
        get;
        init;
    }

    [JsonPropertyName("org_id")]
    public Guid OrgId
    {
        get;
        init;
    }

    [JsonPropertyName("created_time")]
    public long CreatedTime
    {
        get;
        init;
    }

    [JsonPropertyName("modified_time")]
    public long ModifiedTime
    {
        get;
        init;
    }

    /// <summary>
    /// The relationship is optional and is passed through unchanged, so it may be null.
    /// </summary>
    public MapElement ToMapElement(MapRelationshipData? relationship = null)
    {
        // ImageName takes the map's full-size URL rather than its name.
        var mapImage = new MapImage
        {
            Height = Height,
            Width = Width,
            ImageName = Url,
        };

        // The map's metre height becomes Length. Offsets are fixed at 0, so OriginX and OriginY do
        // not move the map.
        var mapDetails = new MapDetails
        {
            Length = (float)HeightInMeters,
            Width = (float)WidthInMeters,
            Units = UnitOfMeasurement.Meters,
            Image = mapImage,
            OffsetX = 0,
            OffsetY = 0,
        };

        // Runs on mapDetails in place before it is attached. Whatever it changes is therefore what
        // the MapElement carries.
        mapDetails.ConvertToInternalUom();

        // Id uses MapId.ToString(), matching a client's IncomingId for the same map. OutgoingId is
        // built from OrgId and SiteId just as it is for clients.
        return new MapElement
        {
            Id = MapId.ToString(),
            Level = Level,
            Name = Name,
            Details = mapDetails,
            OutgoingId = JuniperHelper.BuildOutgoingId(OrgId, SiteId),
            RelationshipData = relationship,
        };
    }
}
