/*
 * Bit flags naming data categories that can be combined.
 */
using System;

namespace Domain.Enums;

/// <summary>
/// Each value is one bit, so BATTERY | WIFI gives 33 and HasFlag can test each category.
/// </summary>
[Flags]
public enum CookerFlags
{
    BATTERY =           1,
    SMART_BATTERY =     2,
    DATA =              4,
    APP =               8,
    CELLULAR =          16,
    WIFI =              32,
    WEB_APP =           64,
    VPN =               128,
    // Names the collectors use
    Battery = BATTERY,
    Foreground = APP,
    Network = DATA
}
