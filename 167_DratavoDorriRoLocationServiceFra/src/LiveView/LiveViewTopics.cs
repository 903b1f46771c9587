namespace Dratavo.DorriRo.LocationService.Framework.Core.LiveView;

/// <summary>
/// Rules will be reported to.
/// </summary>
public enum LiveViewTopics
{
    /// <summary>
    /// None is the default value of the enum; an unset field reads as None.
    /// </summary>
    None,
    SignificantChange,
    Display,
    All,
}
