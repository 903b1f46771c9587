namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api
{
    /// <summary>
    /// Permission and feature names the profile checks use (as named in the older Insight API's ProfileController).
    /// </summary>
    internal static class AccessControlSettings
    {
        public const string AccessOi = "AccessOI";
        public const string AccessPsUtilization = "AccessPSUtil";
        public const string AccessLockdown = "AccessLockdown";
        public const string AccessVpn = "AccessVPN";
        public const string AccessFindDevice = "AccessFind";
        public const string CreateOIProfilePool = "CreateOIProfilePool";
        public const string CreatePsUtilizationProfile = "CreatePSUtilizationProfile";
        public const string CreateLockdownProfile = "CreateLockdownProfile";
        public const string CreateVpnProfile = "CreateVpnProfile";
        public const string CreateFindDeviceProfile = "CreateFindDeviceProfile";
        public const string OiProfileFullAccess = "ProfileFullAccess";
        public const string PoolFullAccess = "PoolFullAccess";
        public const string WatchListProfileFullAccess = "WatchListProfileFullAccess";
        public const string PsUtilizationProfileFullAccess = "PsUtilizationProfileFullAccess";
        public const string LockdownProfileFullAccess = "LockdownProfileFullAccess";
        public const string VpnProfileFullAccess = "VpnProfileFullAccess";
        public const string FindDeviceProfileFullAccess = "FindDeviceProfileFullAccess";
        public static readonly string[] WatchListOperationsPermissions = { "AccessWL" };
        public static readonly string[] OnlyWatchListCreatePermisson = { "CreateWLProfile" };
    }
}
