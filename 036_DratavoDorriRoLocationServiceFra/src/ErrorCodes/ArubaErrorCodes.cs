namespace Dratavo.DorriRo.LocationService.Framework.Contracts.ErrorCodes;

/// <summary>
/// Contains error codes for Aruba Central data provider.
/// </summary>
public static class ArubaErrorCodes
{
    /// <summary>
    /// Error code for an unknown exception.
    /// </summary>
    public const string UnknownException = "ls_Aruba_UnknownException";

    /// <summary>
    /// Error code for an unauthorized access.
    /// </summary>
    public const string Unauthorized = "ls_Aruba_Unauthorized";

    /// <summary>
    /// Error code for a not found resource.
    /// </summary>
    public const string NotFound = "ls_Aruba_NotFound";

    /// <summary>
    /// Error code for a too many requests.
    /// </summary>
    public const string TooManyRequests = "ls_Aruba_TooManyRequests";

    /// <summary>
    /// Error code for invalid REST API credentials.
    /// </summary>
    public const string InvalidRestApiCredentials = "ls_Aruba_InvalidRestApiUrl";

    /// <summary>
    /// Error code for invalid streaming credentials.
    /// </summary>
    public const string InvalidStreamingCredentials = "ls_Aruba_InvalidStreamingCredentials";

    /// <summary>
    /// Error code for general authentication issues.
    /// </summary>
    public const string InvalidAuthenticationCredentials = "ls_Aruba_InvalidAuthenticationCredentials";

    /// <summary>
    /// Error code for a timeout.
    /// </summary>
    public const string Timeout = "ls_Aruba_Timeout";

    /// <summary>
    /// Error code for an unavailable service.
    /// </summary>
    public const string Unavailable = "ls_Aruba_Unavailable";

    /// <summary>
    /// Error code for an unavailable floor image.
    /// </summary>
    public const string FloorImageUnavailable = "ls_Aruba_FloorImageUnavailable";

    /// <summary>
    /// Error code for an invalid format.
    /// </summary>
    public const string InvalidFormat = "ls_Aruba_InvalidFormat";

    /// <summary>
    /// Error code for an unavailable access points.
    /// </summary>
    public const string AccessPointsUnavailable = "ls_Aruba_AccessPointsUnavailable";
}
