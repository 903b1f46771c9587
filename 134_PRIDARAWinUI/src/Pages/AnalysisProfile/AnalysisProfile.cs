/*
 * Display row for one analysis profile: its name and dashboard list text.
 */
namespace PRIDARA.WinUI.Pages.AnalysisProfile;

internal class AnalysisProfile
{
    public required string Name { get; set; }
    public required string Dashboard { get; set; }
}
