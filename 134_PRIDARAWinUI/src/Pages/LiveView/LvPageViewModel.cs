/*
 * Keeps an observable list of live view sessions in step with each incoming batch and turns server
 * system-view identifiers into localized display names. FromModel walks the batch by start time,
 * appends new sessions, replaces changed ones in place by Id, then drops sessions whose Id is
 * gone. The two flags are recomputed on every call, and names of types 1 to 11 pass through
 * ConvertSystemViewName.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml;
using WinRT;
using PRIDARA.WinUI.Helpers;
using PRIDARA.WinUI.Pages.Watchlist;

namespace PRIDARA.WinUI.Pages.LiveView;

partial class LvPageViewModel(ResourceManager resource) : ObservableObject
{
    [ObservableProperty] private ObservableCollection<LiveViewModel> _liveViewSessions = new();
    [ObservableProperty] private bool _isSessionsActive;
    [ObservableProperty] private bool _isDeviceOutsideFence;

    /// <summary>
    /// Maps server view identifiers to resource keys; lookups are case-sensitive, so a differently
    /// cased identifier falls through as a custom name.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> SystemViewDisplayMap = 
        new Dictionary<string, string>
    {
        ["lv-system-mc-view"] = "lv_system_mc_view",
        ["lv-system-app"] = "lv_system_app",
        ["lv-system-usage-wifi"] = "lv_system_usage_wifi",
        ["lv-system-cellular"] = "lv_system_cellular",
        ["lv-system-battery-status"] = "lv_system_battery_status",
        ["lv-system-last-location"] = "lv_system_last_location",
        ["lv-system-device-list"] = "lv_system_device_list",
        ["lv-system-watchlist-view"] = "lv_system_watchlist",
        ["lv-system-default-view"] = "lv_system_default_view",
        ["lv-system-snap-view"] = "lv_system_snap_view",
        ["lv-system-ps-view"] = "lv_system_ps_view",
    };

    /// <summary>
    /// For example, "lv-system-app" yields the text for key "lv_system_app", while "My View" is
    /// returned unchanged.
    /// </summary>
    public string ConvertSystemViewName(string serverName)
    {
        // 1. 基礎檢查：若 serverName 為空，直接返回空字串
        if (string.IsNullOrWhiteSpace(serverName))
        {
            return string.Empty;
        }

        // 2. 嘗試從 Map 中查找對應的本地化 Key
        if (!SystemViewDisplayMap.TryGetValue(serverName, out var localizationKey))
        {
            // 3. 若伺服器回傳的是自定義名稱，則原樣返回
            return serverName;
        }

        // 4. 透過 ResourceManager 獲取 .resw 中的本地化字串
        return resource.Get(localizationKey);
    }

    public void FromModel(List<LiveViewModel> models)
    {
        // The fence flag is cleared first so it reflects only the current batch; any single
        // outside-fence session sets it.
        IsDeviceOutsideFence = false;
        IsSessionsActive = models.Count != 0;
        
        foreach (var model in models.OrderBy(x => x.StartTime))
        {
            // Check for fence status
            if(model.IsOutsideFence) IsDeviceOutsideFence = true;
            
            // Identify from exist models
            var existModel = LiveViewSessions.FirstOrDefault(x => x.Id == model.Id);

            // not exist, save it
            if (existModel is null)
            {
                if(model.Type is >= 1 and <= 11) 
                    model.Name = ConvertSystemViewName(model.Name);
                
                LiveViewSessions.Add(model);
                continue;
            }

            // if exist, update exist model
            {
                // The position is taken before removal so the replacement keeps the old slot and
                // the on-screen order.
                var insertIndex = LiveViewSessions.IndexOf(existModel);
                
                if(model.Type is >= 1 and <= 11) 
                    model.Name = ConvertSystemViewName(model.Name);
                
                // If the incoming model compares equal to the stored one, the collection is left
                // untouched and no change notification is raised.
                if(existModel == model)
                    continue;
                
                LiveViewSessions.Remove(existModel);
                LiveViewSessions.Insert(insertIndex,model);
            }
        }
        
        // remove unused items
        var ids = models.Select(m => m.Id).ToHashSet();
        // Example: sessions [A,B,C] and batch [B',D] end as [B',D]: B' replaces B in place, D is
        // appended, and A and C are removed here.
        var toRemove = LiveViewSessions.Where(x => !ids.Contains(x.Id)).ToArray();
        
        foreach (var item in toRemove)
            LiveViewSessions.Remove(item);
    }
}
