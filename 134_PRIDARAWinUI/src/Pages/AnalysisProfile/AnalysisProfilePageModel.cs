/*
 * Input for a profile row: a name and the CookerFlags naming its dashboards.
 */
using PRIDARA.WinUI.IPC.Protomux.XMessage;

namespace PRIDARA.WinUI.Pages.AnalysisProfile;

internal class AnalysisProfilePageModel
{
    public required string Name { get; set; }
    public required CookerFlags CookerFlags { get; set; }
}
