namespace Dratavo.MobiControl.Contracts.PublicApi.HealthAttestation
{
    /// <summary>
    /// Represent the TMP version.
    /// </summary>
    public class TpmVersion
    {
        /// <summary>
        /// Represents the tpm spec version.
        /// </summary>
        public string TpmSpecVersion { get; set; }

        /// <summary>
        /// Represents the tpm spec level.
        /// </summary>
        public string TpmSpecLevel { get; set; }

        /// <summary>
        /// Represents the tpm spec revision.
        /// </summary>
        public string TpmSpecRevision { get; set; }
    }
}
