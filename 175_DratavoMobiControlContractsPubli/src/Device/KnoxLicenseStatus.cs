/*
 * Knox license states numbered 0 to 6, with Unknown as the zero default.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    public enum KnoxLicenseStatus
    {
        Unknown = 0,
        Valid = 1,
        Expired = 2,
        Terminated = 3,
        FailedToActivate = 4,
        Invalid = 5,
        Deactivated = 6
    }
}
