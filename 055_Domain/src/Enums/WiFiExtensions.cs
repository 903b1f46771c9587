/*
 * Sorts an integer frequency into the Wi-Fi standard group whose band contains it.
 */
namespace Domain.Enums;

public static class WiFiExtensions
{
    /// <summary>
    /// Each band is a half-open range, so a boundary value like 5100000 maps to
    /// S_802_11_a_h_n_ac_ax, not S_802_11_j.
    /// </summary>
    public static WifiFrequency GetWifiFrequency(this int frequency)
    {
        // Values in gaps between bands, such as 2500000, and zero or negative input all fall
        // through to Unknown.
        return frequency switch
        {
            >= 800000 and < 1000000 => WifiFrequency.S_802_11_ah,
            >= 2400000 and < 2500000 => WifiFrequency.S_802_11_b_g_n_ax,
            >= 3600000 and < 3700000 => WifiFrequency.S_802_11_y,
            >= 4900000 and < 5100000 => WifiFrequency.S_802_11_j,
            >= 5100000 and < 5850000 => WifiFrequency.S_802_11_a_h_n_ac_ax,
            >= 5850000 and < 5925000 => WifiFrequency.S_802_11_p,
            >= 5925000 and < 7150000 => WifiFrequency.S_802_11_ax_be,
            >= 42350000 and < 48350000 => WifiFrequency.S_802_11_aj,
            >= 57200000 and < 74550000 => WifiFrequency.S_802_11_ad_aj_ay,
            _ => WifiFrequency.Unknown
        };
    }
}
