namespace Dratavo.MobiControl.Contracts.PublicApi
{
    /// <summary>
    /// Intended use for certificate.
    /// </summary>
    public enum CertificateUsage
    {
        None = 0,
        
        Signing = 1,
        
        Encryption = 2,
        
        SigningAndEncryption = 3,
    }
}
