/*
 * Eight single-bit flags that combine freely, e.g. BATTERY | WIFI = 1 + 32 = 33.
 */
using System;

namespace PRIDARA.WinUI.Pages.AnalysisProfile;

[Flags]
public enum CookerFlags
{
    BATTERY     = 1 << 0,
    SMART_BATTERY = 1 << 1,
    DATA        = 1 << 2,
    APP         = 1 << 3,
    CELLULAR    = 1 << 4,
    WIFI        = 1 << 5,
    WEB_APP     = 1 << 6,
    VPN         = 1 << 7,
}
