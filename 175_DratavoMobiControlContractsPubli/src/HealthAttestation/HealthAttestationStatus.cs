/*
 * Health attestation states with explicit, non-contiguous numbers; 4, 5, 7 and 10 to 92 name no
 * member.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.HealthAttestation
{
    /// <summary>
    /// Defines Health attestation statuses
    /// </summary>
    public enum HealthAttestationStatus
    {
        Unknown = 0,
        PreparingRequest = 1,
        WaitingForResponse = 2,
        DataReady = 3,
        TpmNotReady = 6,
        TpmKnownProblem = 8,
        TpmNotCompatible = 9,
        /// <summary>
        /// Values 93 to 99 form a separate band above the 0 to 9 values listed before them.
        /// </summary>
        OldReportReceived = 93,
        CertificateReceived = 94,
        ReportReceived = 95,
        ServerRequestFailed = 96,
        VerifyRequestNotAnswered = 97,
        HealthStatusNotDetected = 98,
        CachedNonceNotFound = 99,
    }
}
