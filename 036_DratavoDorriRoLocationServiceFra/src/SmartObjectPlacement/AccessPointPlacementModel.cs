namespace Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement
{
    /// <summary>
    /// The access point placement data.
    /// </summary>
    public record AccessPointPlacementModel : SmartObjectPlacementModel
    {
        /// <summary>
        /// Gets or sets the id of identity from DorriRo as the access point.
        /// It is Id value from Identity.AccessPoint.
        /// </summary>
        public required Guid AccessPointId { get; set; }

        /// <inheritdoc />
        protected override void SetSpecificPlacement(SmartObjectPlacementModel smartObjectPlacementModel)
        {
            // A caller passing a camera or other placement into an access point record fails here
            // instead of silently keeping the old id.
            if (smartObjectPlacementModel is not AccessPointPlacementModel accessPointPlacement)
            {
                throw new InvalidOperationException("Mismatched type for AccessPointPlacement.");
            }

            // Only the id is specific; shared fields are copied by the base ModifyProperties.
            AccessPointId = accessPointPlacement.AccessPointId;
        }

        /// <inheritdoc />
        protected override SmartObjectPlacementModel CreateSpecificPlacementModel() => new AccessPointPlacementModel
        {
            AccessPointId = AccessPointId
        };
    }
}
