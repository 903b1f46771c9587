namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    /// <summary>
    /// Represents a device's KNOX license status.
    /// </summary>
    public enum DeviceKnoxLicenseStatus
    {
        /// <summary>
        /// Unknown.
        /// </summary>
        Unknown = 0,

        ///<summary>License has not been validated against the Samsung KSP server yet.</summary>
        Pending = 1,

        /// <summary>Valid license.</summary>
        Active = 2,

        /// <summary>Failed to validate license due to undefined server validation error.</summary>
        FailedUnknownError = 3,

        ///<summary>Failed to validate license due to an invalid parameter sent to KSP as part of the validation operation.</summary>
        FailedNullParametersError = 4,

        /// <summary>Failed to validate license due to an unexpected (internal) failure when performing validation operation.</summary>
        FailedInternalError = 5,

        /// <summary>Failed to validate license due to an unexpected (internal) failure on the Samsung KSP.</summary>
        FailedInternalServerError = 6,

        /// <summary>Failed to validate license due to invalid license model or credentials determined by KSP.</summary>
        FailedInvalidLicenseError = 7,

        /// <summary>Failed to validate license due to license being deactivated determined by KSP.</summary>
        FailedLicenseDeactivatedError = 8,

        /// <summary>Failed to validate license due to license being expired determined by KSP.</summary>
        FailedLicenseExpiredError = 9,

        /// <summary>Failed to validate license due to license quantity exhausted determined by KSP.</summary>
        FailedLicenseQuantityExhausted = 10,

        /// <summary>Failed to validate license due to license being terminated determined by KSP.</summary>
        FailedLicenseTerminatedError = 11,

        ///<summary>Failed to validate license due to a communication error with the KSP due to a local network error.</summary>
        FailedNetworkDisconnectedError = 12,

        ///<summary>Failed to validate license due to a communication error with the KSP due to a generic network error.</summary>
        FailedNetworkGeneralError = 13,

        /// <summary>User maybe declined the license agreement.</summary>
        FailedUserDidNotAcceptLicenseAgreement = 14,
    }
}
