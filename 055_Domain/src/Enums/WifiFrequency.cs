namespace Domain.Enums;

/// <summary>
/// Members carry implicit values from zero, so Unknown is the default; reordering or inserting
/// members changes stored or serialized numbers.
/// </summary>
public enum WifiFrequency
{
    Unknown, // Unknown, meaning not determined

    S_802_11_ah, // 900 MHZ
    S_802_11_b_g_n_ax, // 2400 MHZ
    S_802_11_y, // 3650 MHZ
    S_802_11_j, // 4900 MHZ

    S_802_11_a_h_n_ac_ax, // 5000 MHZ
    S_802_11_p, // 5900 MHZ

    S_802_11_ax_be, // 6 GHZ

    S_802_11_aj, // 45000 MHZ
    S_802_11_ad_aj_ay, // 60000 MHZ
}
