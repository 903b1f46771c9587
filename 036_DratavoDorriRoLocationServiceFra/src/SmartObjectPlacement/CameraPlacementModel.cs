namespace Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement
{
    /// <summary>
    /// The Camera placement data.
    /// </summary>
    public record CameraPlacementModel : SmartObjectPlacementModel
    {
        /// <summary>
        /// Gets or sets the id of identity from DorriRo as the CameraPlacement.
        /// It is Id value from Identity.Camera.
        /// </summary>
        public required Guid CameraId { get; set; }

        /// <inheritdoc />
        protected override void SetSpecificPlacement(SmartObjectPlacementModel smartObjectPlacementModel)
        {
            // Mixing placement types is a programming error, so this throws rather than returning
            // a validation result.
            if (smartObjectPlacementModel is not CameraPlacementModel cameraPlacementModel)
            {
                throw new InvalidOperationException("Mismatched type for CameraPlacement.");
            }

            // Only the camera id is copied here; the base class handles position and audit fields.
            CameraId = cameraPlacementModel.CameraId;
        }

        /// <inheritdoc />
        protected override SmartObjectPlacementModel CreateSpecificPlacementModel() => new CameraPlacementModel
        {
            CameraId = CameraId
        };
    }
}
