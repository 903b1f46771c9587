/*
 * Knox attestation capability values, with Unknown as zero, the default.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    public enum KnoxAttestationCapability
    {
        Unknown = 0,
        Supported = 1,
        NotSupported = 2,
        Error = 3
    }
}
