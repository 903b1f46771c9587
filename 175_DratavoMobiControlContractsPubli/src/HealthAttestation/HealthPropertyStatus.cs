/*
 * Per-property health statuses numbered 0 to 7; NotReported, the zero value, is the default.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.HealthAttestation
{
    public enum HealthPropertyStatus
    {
        NotReported = 0,

        NotPresent = 1,
        Detected = 2,
        Disabled = 3,
        Enabled = 4,
        DoesNotMatch = 5,
        Overdue = 6,
        OutOfDate = 7
    }
}
