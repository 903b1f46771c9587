namespace Dratavo.MobiControl.Contracts.PublicApi.HealthAttestation
{
    /// <summary>
    /// Compliance result of a Windows Device Health Attestation evaluation
    /// </summary>
    public enum ComplianceStatus
    {
        None = 0,
        Pass = 1,
        Warning = 2,
        Fail = 4
    }
}
