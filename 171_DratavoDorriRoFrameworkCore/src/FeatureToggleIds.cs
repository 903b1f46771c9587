/*
 * Names the feature toggles as string constants, one for each switchable feature. Each value is
 * the text of its own constant name, except Pkce, whose value is "PKCE". Because they are const,
 * they can be written directly as attribute arguments, such as
 * [FeatureToggle(FeatureToggleIds.Swagger)]. Their text is copied into every assembly that uses
 * them when it compiles, so a changed value takes effect only in assemblies rebuilt against it.
 */
namespace Dratavo.DorriRo.Framework.Core
{
    /// <summary>
    /// The value, not the constant name, is the id. Renaming a constant keeps its text, while
    /// editing the string breaks the link to anything keyed by the old text.
    /// </summary>
    public static class FeatureToggleIds
    {
        public const string DeveloperMode = "DeveloperMode";
        public const string Swagger = "Swagger";
        public const string UsageStatistics = "UsageStatistics";
        public const string ReportUsageLog = "ReportUsageLog";
        public const string TrustIfNoHostCertificate = "TrustIfNoHostCertificate";
        public const string RecognizeCulture = "RecognizeCulture";
        public const string UsageVersionTracking = "UsageVersionTracking";
        public const string TicketHistoryDatabase = "TicketHistoryDatabase";
        public const string SelfServiceHosting = "SelfServiceHosting";
        public const string ApiDocumentationHosting = "ApiDocumentationHosting";
        public const string Groups = "Groups";
        public const string FilterOutboundEmailRecipients = "FilterOutboundEmailRecipients";
        public const string GifThumbnail = "GifThumbnail";
        public const string VideoSkinServerUseHttps = "VideoSkinServerUseHttps";
        public const string CustomWorkflows = "CustomWorkflows";
        public const string TicketSearchFilterPassthrough = "TicketSearchFilterPassthrough";
        public const string UnityInstantiationDiagnostics = "UnityInstantiationDiagnostics";
        public const string WorkflowQueue = "WorkflowQueue";
        /// <summary>
        /// GroupsCache and SettingsCache are ids in their own right. Nothing here links them to
        /// Groups or DorriRoSettings.
        /// </summary>
        public const string GroupsCache = "GroupsCache";
        public const string SettingsCache = "SettingsCache";
        public const string DeprecatedEmailConfigurations = "DeprecatedEmailConfigurations";
        public const string AbacAllowableActions = "AbacAllowableActions";
        public const string ResolutionNotes = "ResolutionNotes";
        public const string RemoteControlDeviceLogsCategories = "RemoteControlDeviceLogsCategories";
        public const string XCALogs = "XCALogs";
        public const string GetActivityRefactor = "GetActivityRefactor";
        public const string AdvancedSla = "AdvancedSla";
        public const string ExportSnapshotPdf = "ExportSnapshotPdf";
        public const string HandleInvalidCharsInLdap = "HandleInvalidCharsInLdap";
        public const string Insight = "Insight";
        /// <summary>
        /// Outbound and inbound have separate ids, so either direction can be switched without the
        /// other.
        /// </summary>
        public const string GraphEmailOutbound = "GraphEmailOutbound";
        public const string GraphEmailInbound = "GraphEmailInbound";
        public const string MellerexPresenceTech = "MellerexPresenceTech";
        public const string MellerexPresenceDev = "MellerexPresenceDev";
        public const string ChatBot = "ChatBot";
        public const string UseKioskAndAdminModeActions = "UseKioskAndAdminModeActions";
        /// <summary>
        /// The DashboardPerformance_ prefix groups this id with
        /// DashboardPerformance_SecurityRuleOptimization below. The underscore is part of the id
        /// text.
        /// </summary>
        public const string DashboardPerformance_TicketDataCaching = "DashboardPerformance_TicketDataCaching";
        public const string ContentSecurityPolicy = "ContentSecurityPolicy";
        public const string CorsHeaders = "CorsHeaders";
        public const string DashboardPerformance_SecurityRuleOptimization = "DashboardPerformance_SecurityRuleOptimization";
        /// <summary>
        /// EnableAspNetCore stands alone. The EnableAspNetCore_ ids below are separate strings, and
        /// nothing in this class ties them to this one.
        /// </summary>
        public const string EnableAspNetCore = "EnableAspNetCore";
        public const string UseKestrelServer = "UseKestrelServer";
        public const string InsightDatabase = "InsightDatabase";
        public const string DorriRoSettings = "DorriRoSettings";
        /// <summary>
        /// Members of the EnableAspNetCore_ family, one id per service or component, run from
        /// AccountService through LocationManager.
        /// </summary>
        public const string EnableAspNetCore_AccountService = "EnableAspNetCore_AccountService";
        public const string EnableAspNetCore_CalendarService = "EnableAspNetCore_CalendarService";
        public const string EnableAspNetCore_ExportService = "EnableAspNetCore_ExportService";
        public const string EnableAspNetCore_DeviceWatcherService = "EnableAspNetCore_DeviceWatcherService";
        public const string EnableAspNetCore_SystemService = "EnableAspNetCore_SystemService";
        public const string EnableAspNetCore_DeviceService = "EnableAspNetCore_DeviceService";
        public const string EnableAspNetCore_GroupService = "EnableAspNetCore_GroupService";
        public const string EnableAspNetCore_NotificationService = "EnableAspNetCore_NotificationService";
        public const string EnableAspNetCore_RemoteControlService = "EnableAspNetCore_RemoteControlService";
        public const string EnableAspNetCore_UserInfoService = "EnableAspNetCore_UserInfoService";
        public const string EnableAspNetCore_InsightService = "EnableAspNetCore_InsightService";
        public const string EnableAspNetCore_TicketService = "EnableAspNetCore_TicketService";
        public const string EnableAspNetCore_SignalRService = "EnableAspNetCore_SignalRService";
        public const string EnableAspNetCore_Workflow = "EnableAspNetCore_Workflow";
        public const string EnableAspNetCore_MockService = "EnableAspNetCore_MockService";
        public const string EnableAspNetCore_EmailService = "EnableAspNetCore_EmailService";
        public const string EnableAspNetCore_LocationManager = "EnableAspNetCore_LocationManager";
        public const string AgentService = "AgentService";
        public const string LocationService = "LocationService";
        public const string DorriRoAuthToken = "DorriRoAuthToken";
        public const string StreamViaProxy = "StreamViaProxy";
        public const string LandanixDevicesBalancing = "LandanixDevicesBalancing";
        public const string EnableReports = "EnableReports";
        public const string EnableExternalIncident = "EnableExternalIncident";
        public const string EnableModelContextProtocol = "EnableModelContextProtocol";
        public const string EnableDarkMode = "EnableDarkMode";
        public const string MergeDeltaScreens = "MergeDeltaScreens";
        /// <summary>
        /// This is the only value whose text differs from its constant name. Code that built an id
        /// from nameof(FeatureToggleIds.Pkce) would get "Pkce", not "PKCE".
        /// </summary>
        public const string Pkce = "PKCE";
        public const string AntiForgeryProtection = "AntiForgeryProtection";
        public const string AllowSha1SignatureVerification = "AllowSha1SignatureVerification";
        public const string UseMCPrivateAPIForRC = "UseMCPrivateAPIForRC";
        public const string CameraStreaming = "CameraStreaming";
        public const string IPLookup = "IPLookup";
    }
}
