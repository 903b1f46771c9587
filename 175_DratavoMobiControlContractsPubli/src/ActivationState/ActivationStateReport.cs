namespace Dratavo.MobiControl.Contracts.PublicApi.ActivationState
{
    /// <summary>
    /// Server activation state. This is read-only and always available event if unauthenticated.
    /// </summary>
    public class ActivationStateReport
    {
        /// <summary>
        /// Is ProductLicense set?
        /// </summary>
        public bool ProductLicenseSet { get; set; }

        /// <summary>
        /// Does any administrative user exist?
        /// </summary>
        public bool AdministrativeUserExists { get; set; }

        /// <summary>
        /// Is BaseSecurity enabled?
        /// </summary>
        public bool BaseSecurityEnabled { get; set; }

        /// <summary>
        /// Is EULA accepted?
        /// </summary>
        public bool EulaHasBeenAccepted { get; set; }
    }
}
