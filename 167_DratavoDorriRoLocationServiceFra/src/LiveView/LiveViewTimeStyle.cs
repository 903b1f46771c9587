namespace Dratavo.DorriRo.LocationService.Framework.Core.LiveView;

/// <summary>
/// The LiveView time styles.
/// </summary>
public enum LiveViewTimeStyle
{
    /// <summary>
    /// None is the default value of the enum, so an unset field reads as None.
    /// </summary>
    None,
    Current,
    Specified,
    AllRecords,
}
