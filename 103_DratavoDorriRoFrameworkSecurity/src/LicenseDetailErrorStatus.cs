namespace Dratavo.DorriRo.Framework.Security
{
    /// <summary>
    /// Why reading or activating a license failed; None when it did not.
    /// </summary>
    public enum LicenseDetailErrorStatus
    {
        None = 0,
        CustomerAccessDenied,
        InvalidMcConnectionConfiguration,
        TransferingLicense
    }
}
