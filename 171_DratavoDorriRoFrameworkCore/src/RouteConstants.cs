/*
 * Defines the base path "/sotixsight" and the application routes built on it at compile time, such
 * as RemoteControlPath, which becomes "/sotixsight/rc".
 */
namespace Dratavo.DorriRo.Framework.Core
{
    public static class RouteConstants
    {
        // Routes for the base path
        public const string BasePath = "/sotixsight";

        // Routes for the v2 applications
        public const string OperationalIntelligencePath = $"{BasePath}/i";
        public const string IncidentManagementPath = $"{BasePath}/dashboard";
        public const string ExternalIncidentPath = $"{BasePath}/session";
        public const string ExternalIncidentWorkbenchLaunchPath = $"{BasePath}/externalincident/api/workbench/launch";
        public const string ExternalChatPath = $"{BasePath}/session/chat";
        /// <summary>
        /// LiveViewPath and ChatPath sit under "/sotixsight/i" but repeat that text instead of
        /// using OperationalIntelligencePath, so changing that constant would not move them.
        /// ExternalRemoteControlPath and ExternalChatPath likewise spell out their parent paths.
        /// </summary>
        public const string LiveViewPath = $"{BasePath}/i/liveView";
        public const string SupportRequestsPath = $"{BasePath}/supportrequests";
        public const string UnauthorizedPath = $"{BasePath}/unauthorized";
        public const string RemoteControlPath = $"{BasePath}/rc";
        public const string ChatPath = $"{BasePath}/i/chat";
        public const string ExternalRemoteControlPath = $"{BasePath}/rc/extrc";
        public const string PreviewPath = $"{BasePath}/view";
    }
}
