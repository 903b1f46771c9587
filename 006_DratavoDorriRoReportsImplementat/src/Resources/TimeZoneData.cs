using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Dratavo.DorriRo.Reports.Implementation.Resources;

/// <summary>
/// The IANA id (what the WebView2 renderer's time-zone override takes) of each system time zone,
/// by zone id and by display name.
/// </summary>
internal static class TimeZoneData
{
    public static ImmutableDictionary<string, string> TimeZoneIdMap { get; } = Build(z => z.Id);

    public static ImmutableDictionary<string, string> TimeZoneMap { get; } = Build(z => z.DisplayName);

    private static ImmutableDictionary<string, string> Build(Func<TimeZoneInfo, string> key)
    {
        var map = new Dictionary<string, string>();
        foreach (var zone in TimeZoneInfo.GetSystemTimeZones())
        {
            string iana = zone.HasIanaId ? zone.Id : TimeZoneInfo.TryConvertWindowsIdToIanaId(zone.Id, out var id) ? id : null;
            if (iana != null)
            {
                map.TryAdd(key(zone), iana);
            }
        }
        return map.ToImmutableDictionary();
    }
}
