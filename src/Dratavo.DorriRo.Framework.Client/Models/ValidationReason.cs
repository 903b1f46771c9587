namespace Dratavo.DorriRo.Framework.Client.Models
{
    /// <summary>
    /// Why a console session check failed.
    /// </summary>
    public enum ValidationReason
    {
        None,
        CookieNotFound,
        InvalidCookie,
        NoSessionIdInClaim,
        Mismatch,
        BadConfiguration
    }
}
