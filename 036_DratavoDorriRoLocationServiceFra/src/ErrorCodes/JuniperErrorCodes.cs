namespace Dratavo.DorriRo.LocationService.Framework.Contracts.ErrorCodes;

/// <summary>
/// Contains error codes for Juniper data provider.
/// </summary>
public static class JuniperErrorCodes
{
    /// <summary>
    /// Error code for a not found abstract location.
    /// </summary>
    public const string UrlNotFound = "ls_Juniper_UrlNotFound";

    /// <summary>
    /// Error code for an unavailable floor image.
    /// </summary>
    public const string FloorImageUnavailable = "ls_Juniper_FloorImageUnavailable";

    /// <summary>
    /// Error code for a timeout.
    /// </summary>
    public const string Timeout = "ls_Juniper_Timeout";

    /// <summary>
    /// Error code for an unauthorized access.
    /// </summary>
    public const string Unauthorized = "ls_Juniper_Unauthorized";

    /// <summary>
    /// Error code for an unavailable service.
    /// </summary>
    public const string Unavailable = "ls_Juniper_Unavailable";

    /// <summary>
    /// Error code for an unknown exception.
    /// </summary>
    public const string UnknownException = "ls_Juniper_UnknownException";

    /// <summary>
    /// Error code for an invalid format.
    /// </summary>
    public const string InvalidFormat = "ls_Juniper_InvalidFormat";

    /// <summary>
    /// Error code for an invalid ID.
    /// </summary>
    public const string InvalidId = "ls_Juniper_InvalidId";

    /// <summary>
    /// Error code for too many requests.
    /// </summary>
    public const string TooManyRequests = "ls_Juniper_TooManyRequests";
}
