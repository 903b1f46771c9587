/*
 * Certificate deployment states numbered 0 to 4; Unknown is the zero default.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public enum CertificateDeploymentStatus
    {
        Unknown = 0,
        
        Pushed = 1,
        
        Installed = 2,
        
        Deleted = 3,

        InstalledAndPreserved = 4
    }
}
