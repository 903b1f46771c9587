using System.ComponentModel.DataAnnotations.Schema;
using System.Text;
using System.Text.Json.Serialization;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement
{
    /// <summary>
    /// Smart object placement model.
    /// </summary>
    public abstract record SmartObjectPlacementModel : BaseModel
    {
        /// <summary>
        /// The Spatial reference identifier for the Euclidean coordinate system. See EPSG code for the place
        /// assigned for Euclidean coordinate system.
        /// Reference: https://gis.stackexchange.com/questions/238750/
        ///            what-are-the-different-srids-codes-used-for-applying-euclidean-cartesian-geometri.
        /// </summary>
        public const int EuclideanSrId = 0;

        /// <summary>
        /// Gets or sets the id of floor image as the location anchor.
        /// </summary>
        public Guid FloorImageId { get; set; }

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        [JsonConverter(typeof(EuclideanPointJsonConverter))]
        public NetTopologySuite.Geometries.Point Position { get; set; } = NetTopologySuite.Geometries.Point.Empty;

        /// <summary>
        /// Gets the type of the device this placement belongs to.
        /// </summary>
        public SmartObjectType DeviceType { get; init; }

        /// <summary>
        /// Gets or sets a value indicating whether the placed object is read-only.
        /// </summary>
        [NotMapped]
        public bool IsReadOnly { get; set; }

        /// <inheritdoc />
        protected override bool PrintMembers(StringBuilder builder)
        {
            // The comma is added only when the base printed members, so output never starts with a
            // separator.
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }

            builder.Append($"{nameof(this.FloorImageId)} = {this.FloorImageId}");
            builder.Append($", {nameof(this.Position)} = {this.Position}");
            builder.Append($", {nameof(this.DeviceType)} = {this.DeviceType}");
            builder.Append($", {nameof(this.IsReadOnly)} = {this.IsReadOnly}");

            // Returning true tells derived records that members were written and they must prefix
            // their own with a comma.
            return true;
        }

        /// <summary>
        /// Create the corresponding smart object placement model.
        /// </summary>
        /// <returns>Returns the new instance.</returns>
        public SmartObjectPlacementModel CreateSmartObjectPlacement()
        {
            // The derived type supplies its own id first; shared fields are copied on top.
            var model = CreateSpecificPlacementModel();
            model.FloorImageId = this.FloorImageId;
            // Point instances are mutable, so the copy and the source share the same geometry
            // object.
            model.Position = this.Position;
            // DeviceType and IsReadOnly are not copied; DeviceType is init-only and IsReadOnly is
            // not stored.
            model.CreatedBy = this.CreatedBy;
            model.ModifiedBy = this.ModifiedBy;
            model.CreatedDate = this.CreatedDate;
            model.ValidFrom = this.ValidFrom;

            return model;
        }

        /// <summary>
        /// Modifies the properties of current placement model.
        /// </summary>
        /// <param name="placement">The new placement model.</param>
        public void ModifyProperties(SmartObjectPlacementModel placement)
        {
            // Checked before SetSpecificPlacement so a null gives ArgumentNullException, not the
            // type-mismatch error.
            ArgumentNullException.ThrowIfNull(placement);

            // Runs first so a mismatched type throws before any shared field changes.
            SetSpecificPlacement(placement);
            this.FloorImageId = placement.FloorImageId;
            this.Position = placement.Position;
            // A null ModifiedBy keeps the previous editor instead of clearing it.
            this.ModifiedBy = placement.ModifiedBy ?? this.ModifiedBy;
            // ValidFrom always becomes the server's current UTC time; any value sent by the caller
            // is ignored.
            this.ValidFrom = DateTime.UtcNow;
        }

        /// <summary>
        /// Sets the specific placement.
        /// </summary>
        /// <param name="smartObjectPlacementModel">The placement model.</param>
        protected abstract void SetSpecificPlacement(SmartObjectPlacementModel smartObjectPlacementModel);

        /// <summary>
        /// Creates the placement specific to the smart object type.
        /// </summary>
        /// <returns>The newly created smart object placement model.</returns>
        protected abstract SmartObjectPlacementModel CreateSpecificPlacementModel();
    }
}
