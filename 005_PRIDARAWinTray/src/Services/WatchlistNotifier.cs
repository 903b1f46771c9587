/*
 * Turns watchlist violations into one toast each, naming the violated topic and when the violation
 * happened. Topic names are read from Strings once, when the notifier is built, and ids with no
 * name produce no toast.
 */
using System.Globalization;
using PRIDARA.WinTray.Models;
using PRIDARA.WinTray.Resources;

namespace PRIDARA.WinTray.Services;

internal class WatchlistNotifier
{
    private Toaster _toaster;
    private Dictionary<int, string> _topicsMap;
    public WatchlistNotifier(Toaster toaster)
    {
        _toaster = toaster;
        _topicsMap = new Dictionary<int, string>
        {
            { 1, Strings.wl_cpu_usage },
            { 2, Strings.wl_memory_usage },
            { 8, Strings.wl_used_storage },
            { 40, Strings.wl_battery_lvl },
            { 42, Strings.wl_battery_discharge },
            { 46, Strings.wl_battery_capacity },
            { 60, Strings.wl_hourly_drops },
            { 61, Strings.wl_total_drops },
            { 63, Strings.wl_device_reboot },
            { 80, Strings.wl_network_switch },
            { 90, Strings.wl_cellular },
            { 110, Strings.wl_wifi },
            { 5000, Strings.wl_shared_topic }
        };
    }

    public void SendNotifications(List<WatchListTopics> topics)
    {
        foreach (var topic in topics)
        {
            string topicName = string.Empty;
            // Every id at or above 5000 shares the one shared-topic name, while below that only
            // mapped ids get a name. Example: id 7000 uses the shared-topic name, while id 3 finds
            // nothing and is skipped.
            if (topic.TopicId >= 5000)
            {
                topicName = _topicsMap[5000];
            }
            else
            {
                _topicsMap.TryGetValue(topic.TopicId, out topicName);
            }
            if (!string.IsNullOrEmpty(topicName))
            {
                var culture = CultureInfo.CurrentUICulture;
                // The violation time is shown as a short date and a short time in the current UI
                // culture; a null time formats as empty text.
                _toaster.SendToastUser(string.Format(Strings.wl_violation, topicName, topic.ViolationTime?.ToLocalTime().ToString("d", culture), topic.ViolationTime?.ToLocalTime().ToString("t", culture)));
            }
        }
    }
}
