/*
 * Knox attestation states; the numbering skips 1, so 1 names no member.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    public enum KnoxAttestationStatus
    {
        Unknown = 0,
        NotStarted = 2,
        Pending = 3,
        Passed = 4,
        Failed = 5
    }
}
