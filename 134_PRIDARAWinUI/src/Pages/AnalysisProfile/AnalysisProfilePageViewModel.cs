/*
 * Builds the page's profile list from models. Each profile's CookerFlags become a sorted,
 * comma-separated text of localized dashboard names looked up through ResourceManager.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIDARA.WinUI.Helpers;
using PRIDARA.WinUI.IPC.Protomux.XMessage;

namespace PRIDARA.WinUI.Pages.AnalysisProfile;

internal partial class AnalysisProfilePageViewModel(ResourceManager resource) : ObservableObject
{
    private readonly ResourceManager _resource = resource;

    [ObservableProperty] private ObservableCollection<AnalysisProfile> _analysiProfiles = new();

    private readonly Dictionary<CookerFlags, string> _dashboard_resource = new()
    {
        { CookerFlags.BATTERY, "dashboard_battery_status" },
        { CookerFlags.SMART_BATTERY, "dashboard_smart_battery" },
        { CookerFlags.DATA, "dashboard_data_usage" },
        { CookerFlags.APP, "dashboard_app_usage" },
        { CookerFlags.CELLULAR, "dashboard_cellular" },
        { CookerFlags.WIFI, "dashboard_wifi" },
        { CookerFlags.WEB_APP, "dashboard_web_app" },
        { CookerFlags.VPN, "dashboard_vpn" },
    };

    public void FromModel(List<AnalysisProfilePageModel> models)
    {
        // The same collection is cleared and refilled rather than replaced, so bound views keep
        // their reference and see each change.
        AnalysiProfiles.Clear();

        foreach (var model in models)
        {
            AnalysiProfiles.Add(new AnalysisProfile
            {
                Name = model.Name,
                Dashboard = GetDashboard(model.CookerFlags)
            });
        }
    }

    public string GetDashboard(CookerFlags cookerFlags)
    {
        List<string> strings = [];
        // Every enum value is tested with HasFlag, so a zero-valued or combined member would match
        // too; a flag missing from the map looks up the key "NONE".
        foreach (CookerFlags flag in Enum.GetValues(typeof(CookerFlags)))
        {
            if (cookerFlags.HasFlag(flag))
            {
                strings.Add(
                    _resource.Get(_dashboard_resource.GetValueOrDefault(flag, "NONE")
                    )
                );
            }
        }

        // BATTERY | WIFI yields the strings for dashboard_battery_status and dashboard_wifi,
        // ordered by default string comparison and joined with ", "; no match yields an empty
        // string.
        return string.Join(", ", strings.OrderBy(x => x).ToList());
    }
}
