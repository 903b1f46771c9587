using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using NetTopologySuite.Geometries;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Data
{
    /// <summary>
    ///     Represents the base model for bulk-creating or modifying smart objects
    ///     within a specific building and floor context.
    /// </summary>
    public record BulkSmartObjectBaseModel
    {
        /// <summary>
        ///     Gets or sets the name of the building where the smart object is assigned.
        /// </summary>
        [Required]
        public required string BuildingName { get; set; }

        /// <summary>
        ///     Gets or sets the name of the floor where the smart object is assigned.
        /// </summary>
        [Required]
        public required string FloorName { get; set; }

        /// <summary>
        ///     The location of this smart object within its floor plan.
        /// </summary>
        [JsonConverter(typeof(EuclideanPointJsonConverter))]
        [Required]
        public Point Position { get; set; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="BulkSmartObjectBaseModel" /> class,
        ///     setting the default position to <see cref="Point.Empty" />.
        /// </summary>
        public BulkSmartObjectBaseModel()
        {
            // Point.Empty keeps Position non-null when the caller omits it; it is an empty
            // geometry, not the origin.
            Position = Point.Empty;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="BulkSmartObjectBaseModel" /> class,
        ///     copying values from an existing model.
        /// </summary>
        /// <param name="original">The model to copy values from.</param>
        [SetsRequiredMembers]
        protected BulkSmartObjectBaseModel(BulkSmartObjectBaseModel original)
        {
            BuildingName = original.BuildingName;
            FloorName = original.FloorName;
            // The same Point instance is shared with the original, so mutating its coordinates
            // affects both records.
            Position = original.Position;
        }
    }
}
