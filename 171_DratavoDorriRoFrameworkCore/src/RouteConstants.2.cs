/*
 * Holds absolute route paths, each starting with BasePath "/sotixsight" written out in full, so
 * changing BasePath alone does not move the others.
 */
namespace Dratavo.DorriRo.Framework.Core
{
	public static class RouteConstants
	{
		public const string BasePath = "/sotixsight";

		#region portal

		public const string OperationalIntelligencePath = "/sotixsight/i";
		public const string IncidentManagementPath = "/sotixsight/dashboard";
		public const string ExternalIncidentPath = "/sotixsight/session";
		public const string ExternalIncidentWorkbenchLaunchPath = "/sotixsight/externalincident/api/workbench/launch";

		/// <summary>
		/// Some paths nest under others. ExternalChatPath extends ExternalIncidentPath with
		/// "/chat", LiveViewPath and ChatPath extend OperationalIntelligencePath, and
		/// ExternalRemoteControlPath extends RemoteControlPath.
		/// </summary>
		public const string ExternalChatPath = "/sotixsight/session/chat";
		public const string LiveViewPath = "/sotixsight/i/liveView";
		public const string SupportRequestsPath = "/sotixsight/supportrequests";
		public const string UnauthorizedPath = "/sotixsight/unauthorized";
		public const string RemoteControlPath = "/sotixsight/rc";
		public const string ChatPath = "/sotixsight/i/chat";
		public const string ExternalRemoteControlPath = "/sotixsight/rc/extrc";
		public const string PreviewPath = "/sotixsight/view";
		#endregion
	}
}
