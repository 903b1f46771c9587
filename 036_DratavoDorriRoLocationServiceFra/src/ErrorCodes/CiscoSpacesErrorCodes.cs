namespace Dratavo.DorriRo.LocationService.Framework.Contracts.ErrorCodes;

/// <summary>
/// Contains error codes for Cisco Spaces data provider.
/// </summary>
public static class CiscoSpacesErrorCodes
{
    /// <summary>
    /// Error code for an unknown exception.
    /// </summary>
    public const string UnknownException = "ls_CiscoSpaces_UnknownException";

    /// <summary>
    /// Error code for an unauthorized access.
    /// </summary>
    public const string Unauthorized = "ls_CiscoSpaces_Unauthorized";

    /// <summary>
    /// Error code for a not found abstract location.
    /// </summary>
    public const string UrlNotFound = "ls_CiscoSpaces_UrlNotFound";

    /// <summary>
    /// Error code for a timeout.
    /// </summary>
    public const string Timeout = "ls_CiscoSpaces_Timeout";

    /// <summary>
    /// Error code for a host not found exception.
    /// </summary>
    public const string HostNotFound = "ls_CiscoSpaces_HostNotFound";

    /// <summary>
    /// Error code for an unavailable service.
    /// </summary>
    public const string Unavailable = "ls_CiscoSpaces_Unavailable";

    /// <summary>
    /// Error code for an unavailable floor image.
    /// </summary>
    public const string FloorImageUnavailable = "ls_CiscoSpaces_FloorImageUnavailable";

    /// <summary>
    /// Error code for an unavailable map hierarchy.
    /// </summary>
    public const string MapHierarchyUnavailable = "ls_CiscoSpaces_MapHierarchyUnavailable";

    /// <summary>
    /// Error code for an unavailable floor.
    /// </summary>
    public const string FloorUnavailable = "ls_CiscoSpaces_FloorUnavailable";

    /// <summary>
    /// Error code for an unavailable clients.
    /// </summary>
    public const string ClientsUnavailable = "ls_CiscoSpaces_ClientsUnavailable";

    /// <summary>
    /// Error code for an unavailable access points.
    /// </summary>
    public const string AccessPointsUnavailable = "ls_CiscoSpaces_AccessPointsUnavailable";
}
