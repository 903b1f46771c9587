namespace Dratavo.MobiControl.Contracts.PublicApi.Certificate
{
    /// <summary>
    /// Action to be performed for Device Certificates
    /// </summary>
    public enum DeviceCertificateActionKind
    {
        Renew = 0,
        Revoke = 1
    }
}
