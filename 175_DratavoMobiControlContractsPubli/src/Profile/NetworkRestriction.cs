namespace Dratavo.MobiControl.Contracts.PublicApi.Profile
{
    /// <summary>
    /// The types of network restriction.
    /// </summary>
    public enum NetworkRestriction
    {
        ActiveSync = 0x01,
        LAN = 0x02,
        WiFi = 0x04,
        Cellular = 0x08,
        Roaming = 0x10,
        AnyNetwork = 0xFFFF
    }
}
