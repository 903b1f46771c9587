/*
 * Turns watchlist topic violations into user toasts. Each topic id is mapped to a localized label,
 * which is formatted into the wl_violation text with the violation's local date and time and sent
 * through Toaster.
 */
using PRIDARA.WinTray.Models;
using PRIDARA.WinTray.Resources;
using PRIDARA.WinTray.Utils;

namespace PRIDARA.WinTray.Services;

class WatchlistNotifier
{
    private Toaster _toaster;
    /// <summary>
    /// Keyed by topic id; ids not listed, other than those at or above 5000, have no label and
    /// produce no toast.
    /// </summary>
    private Dictionary<int, string> _topicsMap;

    public WatchlistNotifier(Toaster toaster)
    {
        _toaster = toaster;
        _topicsMap = new()
        {
            [1] = Strings.wl_cpu_usage,
            [2] = Strings.wl_memory_usage,
            [8] = Strings.wl_used_storage,
            [40] = Strings.wl_battery_lvl,
            [42] = Strings.wl_battery_discharge,
            [46] = Strings.wl_battery_capacity,
            [60] = Strings.wl_hourly_drops,
            [61] = Strings.wl_total_drops,
            [63] = Strings.wl_device_reboot,
            [80] = Strings.wl_network_switch,
            [90] = Strings.wl_cellular,
            [110] = Strings.wl_wifi,
            [5000] = Strings.wl_shared_topic
        };
    }

    public void SendNotifications(List<WatchListTopics> topics)
    {
        foreach (var item in topics)
        {
            var title = string.Empty;
            // Every id of 5000 or more shares one label, so 5003 and 5100 both show
            // wl_shared_topic.
            if (item.TopicId >= 5000)
            {
                title = _topicsMap[5000];
            }
            else
            {
                // On a miss, TryGetValue sets title to null, so an unlisted id such as 3 is
                // skipped by the check below.
                _topicsMap.TryGetValue(item.TopicId, out title);
            }

            if (!string.IsNullOrEmpty(title))
            {
                var cultureInfo = System.Globalization.CultureInfo.CurrentUICulture;
                _toaster.SendToastUser(
                    string.Format(
                        Strings.wl_violation,
                        title,
                        item.ViolationTime?.ToLocalTime().ToString("d", cultureInfo),
                        item.ViolationTime?.ToLocalTime().ToString("t", cultureInfo)
                    )
                );
            }
        }
    }
}
