namespace Dratavo.MobiControl.Contracts.PublicApi.HealthAttestation
{
    /// <summary>
    /// Enum for the Windows Device Health Attestation Compliance Types
    /// </summary>
    public enum ComplianceType
    {
        /// <summary>
        /// Compliance criteria will be evaluated for "Any" of the enabled criteria (logical OR)
        /// </summary>
        Any = 0,

        /// <summary>
        /// Compliance criteria will be evaluated for "All" of the enabled criteria (logical AND)
        /// </summary>
        All,
    }
}
