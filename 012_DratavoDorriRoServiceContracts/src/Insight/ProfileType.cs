namespace Dratavo.DorriRo.Service.Contracts.Insight
{
    /// <summary>
    /// The kind of profile (or pool) a report, schedule or setting belongs to.
    /// </summary>
    public enum ProfileType
    {
        System = 0,
        Profile = 1,
        Pool = 2,
        Lockdown = 3,
        POOL = Pool,
        LOCKDOWN = Lockdown,
        Analysis = 4,
        Utilization = 5,
        Filter = 6,
        Trend = 7,
        Realtime = 8,
        Data = 9,
        LANDANIX = 10,
        WathList = 11,
        FindDevice = 12,
        Oi = 13,
        OiPool = 14,
        PsUtilization = 15,
        Vpn = 16,
    }
}
