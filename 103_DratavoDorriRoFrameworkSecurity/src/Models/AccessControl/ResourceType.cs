namespace Dratavo.DorriRo.Framework.Security.Models.AccessControl
{
    /// <summary>
    /// Kind of resource a permission applies to. General permissions belong to no single resource.
    /// Where callers name one resource two ways, the second name is an alias of the first.
    /// </summary>
    public enum ResourceType
    {
        None = 0,
        General,
        Group,
        Groups = Group,
        SupportQueue,
        Queue = SupportQueue,
        Profile,
        Device,
        WatchList,
        Pool,
        PoolActions,
        PsUtilizationProfile,
        LockdownProfile,
        Lockdown = LockdownProfile,
        LockdownProfileActions,
        VpnProfile,
        FindDeviceProfile,
        Dashboards,
        AnalysisProfile,
        UtilizationProfile,
        QueryProfile,
        TrendProfile,
        RealtimeProfile,
        DataCollectionProfile,
        LandanixProfile,
        ExternalIncident,
        WorkbenchGroup,
        LiveView,
        LiveViewSavedSession,
        LiveViewConfiguration,
        LiveViewAgentPermissionConfiguration,
        LvView,
        LvConfigBundle,
        SavedSession,
        Savedview,
        Bundle,
        AgentPermissions,
        AgentPermissionsConfigBundle,
        Topic
    }
}
