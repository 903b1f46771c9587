/*
 * Declares live-view topics as bit flags, so All is SignificantChange | Display (1 | 2 = 3), plus
 * a sequential time-style enum starting at None.
 */
namespace Dratavo.DorriRo.LocationService.Framework.Core.LiveView;

/// <summary>
/// Defines the types of topics available in LiveStream clients.
/// </summary>
public enum LiveViewTopics
{
    None = 0,
    SignificantChange = 1 << 0,
    Display = 1 << 1,
    All = SignificantChange | Display
}

/// <summary>
/// Defines the types of timestyles for summarizing or processing features.
/// </summary>
public enum LiveViewTimeStyle
{
    None,
    Current,
    Specified,
    AllRecords
}
