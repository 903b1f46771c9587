namespace Dratavo.DorriRo.Framework.RestApi.Security
{
    // Permission names the Insight device-analysis controllers (047) check with HasAnyGeneralAccess /
    // HasAccessToFeature; each value is the permission's name.

    public static class DorriRoGlobalUserPermissions
    {
        public const string AccessOI = nameof(AccessOI);
        public const string AccessWL = nameof(AccessWL);
        public const string AccessPSUtil = nameof(AccessPSUtil);
        public const string AccessFind = nameof(AccessFind);
        public const string AccessLockdown = nameof(AccessLockdown);
        public const string AccessVPN = nameof(AccessVPN);
    }

    public static class AppGlobalUserPermissions
    {
        public const string ManageAppMapping = nameof(ManageAppMapping);
        public const string ManageChartConfigurations = nameof(ManageChartConfigurations);
        public const string ManageRatedCapacities = nameof(ManageRatedCapacities);
        public const string ManageShifts = nameof(ManageShifts);
    }

    public static class PoolUserPermissions
    {
        public const string PoolFullAccess = nameof(PoolFullAccess);
    }

    public static class Features
    {
        public const string AccessOI = DorriRoGlobalUserPermissions.AccessOI;
        public const string AccessWL = DorriRoGlobalUserPermissions.AccessWL;
        public const string AccessPSUtil = DorriRoGlobalUserPermissions.AccessPSUtil;
        public const string AccessFind = DorriRoGlobalUserPermissions.AccessFind;
        public const string AccessLockdown = DorriRoGlobalUserPermissions.AccessLockdown;
        public const string AccessVPN = DorriRoGlobalUserPermissions.AccessVPN;
        public const string ManageChartConfigurations = AppGlobalUserPermissions.ManageChartConfigurations;
    }
}
