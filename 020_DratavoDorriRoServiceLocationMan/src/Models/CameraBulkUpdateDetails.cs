/*
 * Describes one row of a bulk camera update: row number, building, floor, camera details and
 * position.
 */
using System.ComponentModel.DataAnnotations;
using NetTopologySuite.Geometries;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;
using System.Text.Json.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.Service.LocationManager.Api.Models
{
    public record CameraBulkUpdateDetails
    {
        /// <summary>
        /// A nullable int lets [Required] reject a missing row number instead of accepting the
        /// default zero.
        /// </summary>
        [Required]
        public int? RowNumber { get; set; }
        public required string BuildingName { get; set; }
        public required string FloorName { get; set; }
        public required CameraDetails Camera { get; set; }
        /// <summary>
        /// Serialized through EuclideanPointJsonConverter; an empty point is used when the position
        /// is left unset.
        /// </summary>
        [JsonConverter(typeof(EuclideanPointJsonConverter))]
        public Point Position { get; set; } = Point.Empty;
    }
}
