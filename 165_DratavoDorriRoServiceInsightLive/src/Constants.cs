namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    /// <summary>
    /// Parameter and column names the live-view procedures take (as named in the older LiveView.Xds data provider).
    /// </summary>
    internal static class Constants
    {
        public const string UserId = "@userId";
        public const string OsId = "@osId";
        public const string McId = "@mcId";
        public const string SessionId = "@sessionId";
        public const string SavedSessionId = "@savedSessionId";
        public const string IsSaved = "@isSaved";
        public const string ViewId = "@viewId";
        public const string ViewConfig = "@view";
        public const string ViewVersion = "@viewVersion";
        public const string IsDynamic = "@isDynamic";
        public const string DeviceId = "McDeviceId";
    }
}
