using System;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.Contracts.Location
{
    ///<summary>
    /// Represents summary of a Location
    ///</summary>
    public class LocationSummary
    {
        /// <summary>
        /// Gets or sets the location Id.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the location name.
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// Gets or sets the dataprovider of XLocate location.
        /// </summary>
        [JsonPropertyName("dpId")]
        public Guid? DataProviderId { get; set; }

        /// <summary>
        /// Gets or sets the Floor level of the location.
        /// </summary>
        [JsonPropertyName("fLvl")]
        public int FloorLevel { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this is the default location.
        /// </summary>
        [JsonPropertyName("dflt")]
        public bool IsDefault { get; set; }

        /// <summary>
        /// Gets or sets the Id of the image that assosicate with this location.
        /// </summary>
        [JsonPropertyName("locImgId")]
        public Guid LocationImageId { get; set; }

        /// <summary>
        /// Gets the point 1 of the location geography.
        /// </summary>
        [JsonIgnore]
        public (double latitude, double longitude) GeoLocationPoint1 { get; set; }

        /// <summary>
        /// Gets the point 2 of the location geography.
        /// </summary>
        [JsonIgnore]
        public (double latitude, double longitude) GeoLocationPoint2 { get; set; }

        /// <summary>
        /// Gets the location geography as an array.
        /// [0] = Geo Location 1 latitude float
        /// [1] = Geo Location 1 longitude float
        /// </summary>
        [JsonPropertyName("geoLoc")]
        public double[] DisplayGeoLocationPoints => new[] { GeoLocationPoint1.latitude, GeoLocationPoint1.longitude, GeoLocationPoint2.latitude, GeoLocationPoint2.longitude };

        /// <summary>
        /// Gets the point 1 of the geometry.
        /// The geometry points are between 0.0 and 1.0 inclusive to help the client scale the display to any aribitrary shape.
        /// </summary>
        [JsonIgnore]
        public (float x, float y) GeometryPoint1 { get; set; }

        /// <summary>
        /// Gets the point 2 of the geometry.
        /// The geometry points are between 0.0 and 1.0 inclusive to help the client scale the display to any aribitrary shape.
        /// </summary>
        [JsonIgnore]
        public (float x, float y) GeometryPoint2 { get; set; }

        /// <summary>
        /// Gets the geometry points as an array where the values of the points are between 0.0 and 1.0 inclusive to help the
        /// client scale the display to any arbitrary shape.
        /// [0] = Geometry Point 1 x float
        /// [1] = Geometry Point 1 y float
        /// </summary>
        [JsonPropertyName("geomPts")]
        public float[] DisplayGeometryPoints => new[] { GeometryPoint1.x, GeometryPoint1.y, GeometryPoint2.x, GeometryPoint2.y };
    }
}
