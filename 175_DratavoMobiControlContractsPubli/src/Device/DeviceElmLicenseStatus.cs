namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    /// <summary>
    /// Represents a device's enterprise license manager license status.
    /// </summary>
    public enum DeviceElmLicenseStatus
    {
        /// <summary>
        /// Unknown.
        /// </summary>
        Unknown = 0,

        ///<summary>License has not been validated against the Samsung KSP server yet.</summary>
        Pending = 1,

        /// <summary>Valid license.</summary>
        Active = 2,

        /// <summary>Transient validation error occurred.</summary>
        FailedTemporary = 3,

        ///<summary>Permanent validation error occurred.</summary>
        FailedPermanent = 4,

        /// <summary>License has been revoked.</summary>
        Revoked = 5,

        ///<summary>ELM is not required; optional ELM license was activated.</summary>
        FailedOptional = 6,

        ///<summary>User declined validation request.</summary>
        Declined = 7
    }
}
