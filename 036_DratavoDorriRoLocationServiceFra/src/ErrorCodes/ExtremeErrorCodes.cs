namespace Dratavo.DorriRo.LocationService.Framework.Contracts.ErrorCodes;

/// <summary>
/// Contains error codes for Extreme data provider.
/// </summary>
public static class ExtremeErrorCodes
{
    /// <summary>
    /// Error code for an unknown exception.
    /// </summary>
    public const string UnknownException = "ls_Extreme_UnknownException";

    /// <summary>
    /// Error code for an unavailable floor image.
    /// </summary>
    public const string FloorImageUnavailable = "ls_Extreme_FloorImageUnavailable";

    /// <summary>
    /// Error code for an unavailable map hierarchy.
    /// </summary>
    public const string MapHierarchyUnavailable = "ls_Extreme_MapHierarchyUnavailable";

    /// <summary>
    /// Error code for an unavailable floor.
    /// </summary>
    public const string FloorUnavailable = "ls_Extreme_FloorUnavailable";

    /// <summary>
    /// Error code for an authentication exception.
    /// </summary>
    public const string AuthenticationException = "ls_Extreme_AuthenticationException";

    /// <summary>
    /// Error code for unable to parse a floor ID.
    /// </summary>
    public const string UnableToParseFloorId = "ls_Extreme_UnableToParseFloorId";
}
