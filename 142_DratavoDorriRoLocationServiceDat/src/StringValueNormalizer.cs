namespace Dratavo.DorriRo.LocationService.DataAdapters.Common;

/// <summary>
/// The value vendor response strings hold until the response sets them.
/// </summary>
public static class StringValueNormalizer
{
    /// <summary>
    /// An empty string, so an absent field reads as empty rather than null.
    /// </summary>
    public const string DefaultValue = "";
}
