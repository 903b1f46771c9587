using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Framework.Security
{
    /// <summary>
    ///     Defines claims that are specific to the help desk
    /// </summary>
    public static class HelpDeskClaims
    {
        /// <summary>
        /// User Id's claim type
        /// </summary>
        public const string UserIdClaimType = "UserId";
        /// <summary>
        /// AssumeRole claim type
        /// </summary>
        public const string AssumeRoleClaimType = "AssumeRole";
        /// <summary>
        /// AssumeRole claim prefix
        /// </summary>
        public const string AssumeRoleClaimPrefix = "AssumeRole";
        /// <summary>
        ///  AssumeRole for Remote Control claim type
        /// </summary>
        public const string AssumeRoleRcRole = "RC";
        /// <summary>
        /// User's full name (e.g.: support@company.com) claim type
        /// </summary>
        public const string FullyQualifiedNameClaimType = "FullyQualifiedName";
        /// <summary>
        /// User's First name claim type
        /// </summary>
        public const string FirstNameClaimType = "FirstName";
        /// <summary>
        /// User's last name claim type
        /// </summary>
        public const string LastNameClaimType = "LastName";
        /// <summary>
        /// Group ID claim type 
        /// </summary>
        public const string GroupIdClaimType = "GroupId";
        /// <summary>
        /// Create incidents of these given group Ids claim type
        /// </summary>
        public const string CreateIncidentsGroupIdsClaimType = "CreateIncidentsGroupId";
        /// <summary>
        /// Manage external devices of these given group Ids claim type
        /// </summary>
        public const string ManageExternaDeviceGroupIds = "ManageExternaDeviceGroupIds";
        /// <summary>
        /// Role ID claim type
        /// </summary>
        public const string RoleIdClaimType = "RoleId";
        /// <summary>
        /// Role inherits claim type
        /// </summary>
        public const string RoleInheritsClaimType = "RoleInherits";
        /// <summary>
        /// Role inherits from claim type
        /// </summary>
        public const string RolesInheritsFromClaimType = "RoleInheritsFrom";
        /// <summary>
        /// General permission claim type
        /// </summary>
        public const string GeneralPermissionClaimType = "GeneralPermission";
        /// <summary>
        /// Group permission claim type
        /// </summary>
        public const string GroupPermissionClaimType = "GroupPermission";
        /// <summary>
        /// System Administrator claim type
        /// </summary>
        public const string SystemAdminClaimType = "SystemAdmin";
        /// <summary>
        /// Group Administrator claim type
        /// </summary>
        public const string GroupAdminClaimType = "GroupAdmin";
        /// <summary>
        /// Group Technician claim type (formerly called Agent)
        /// </summary>
        public const string GroupTechnicianClaimType = "GroupTechnician";
        /// <summary>
        /// Group reporter claim type (formerly called RequestGroupMember)
        /// </summary>
        public const string GroupReporterClaimType = "GroupReporter";
        /// <summary>
        /// Request's group ID claim type
        /// </summary>
        public const string RequestGroupIdClaimType = "RequestGroupId";
        /// <summary>
        /// Profile Administration Claim
        /// </summary>
        public const string ProfileAdminClaimType = "ProfileAdmin";
        /// <summary>
        /// Watchlist Profile Administration Admin Claim
        /// </summary>
        public const string WatchlistProfileAdminClaimType = "WatchlistProfileAdmin";
        /// <summary>
        /// Vpn Profile Administration Admin Claim
        /// </summary>
        public const string VpnProfileAdminClaimType = "VpnProfileAdmin";
        /// <summary>
        /// Find Device Profile Administration Admin Claim
        /// </summary>
        public const string FindDeviceProfileAdminClaimType = "FindDeviceProfileAdmin";
        /// <summary>
        /// PoolAdmin claim type
        /// </summary>
        public const string PoolAdminClaimType = "PoolAdmin";
        /// <summary>
        /// LvView Admin claim type
        /// </summary>
        public const string LvViewAdminClaimType = "LvViewAdmin";
        /// <summary>
        /// LvSavedSession admin claim type
        /// </summary>
        public const string LvSavedSessionAdminClaimType = "LvSavedSessionAdmin";
        /// <summary>
        /// LvConfigurationAdmin claim type;
        /// </summary>
        public const string LvConfigurationAdminClaimType = "LvConfigurationsAdmin";
        /// <summary>
        /// ApConfigurationAdmin claim type
        /// </summary>
        public const string ApConfigurationAdminClaimType = "ApConfigurationAdmin";
        /// <summary>
        /// PsUtilization admin claim type
        /// </summary>
        public const string PsUtilizationAdminClaimType = "PsUtilizationProfileAdmin";
        /// <summary>
        /// Lockdown admin claim type
        /// </summary>
        public const string LockdownAdminClaimType = "LockdownProfileAdmin";
        /// <summary>
        /// DorriRo Session ID claim type
        /// </summary>
        public const string DorriRoSessionId = "DorriRoSessionId";
        /// <summary>
        /// External User ID Claim Type
        /// </summary>
        public const string ExternalUserIdClaimType = "ExternalUserIdClaimType";

        /// <summary>
        ///     Help Desk claim types.
        /// </summary>
        public static readonly string[] ClaimTypes =
        {
            GroupAdminClaimType, 
            GroupIdClaimType, 
            GroupReporterClaimType, 
            GroupTechnicianClaimType, 
            RequestGroupIdClaimType,
            SystemAdminClaimType,
            UserIdClaimType,
            FullyQualifiedNameClaimType,
            FirstNameClaimType,
            LastNameClaimType
        };

        /// <summary>
        ///     Predefined claim role values
        /// </summary>
        public static class Roles
        {
            /// <summary>
            ///     Used to access the authorized REST API.
            /// </summary>
            /// <para>
            ///     The REST-API consumer passes the authorization header and the AssumeRole header to indicate
            ///     the username to perform the operation.
            ///     The HelpDesk authorization service will parse the header and generate a bearer token for username
            ///     with role of WorkflowService.
            /// </para>
            public const string WorkflowService = "WorkflowService";
        }
        /// <summary>
        /// Service names that are carried as values of the "Service" claim type.
        /// </summary>
        public static class Services
        {
            /// <summary>
            /// This is the claim type; every other constant in this class is a possible value for
            /// it.
            /// </summary>
            public const string ClaimType = "Service";
            public const string Activity = "Activity";
            public const string Attachment = "Attachment";
            public const string Email = "Email";
            public const string Account = "Account";
            public const string History = "History";
            public const string Watcher = "Watcher";
            public const string UserInfo = "UserInfo";
            public const string Privacy = "Privacy";
            public const string Ticket = "Ticket";
            public const string Group = "Group";
            public const string RemoteControl = "RemoteControl";
            public const string Messaging = "Messaging";
            public const string Snapshot = "Snapshot";
            public const string System = "System";
            public const string Reporter = "Reporter";
            public const string Export = "Export";
            public const string Device = "Device";
            /// <summary>
            /// Names are matched as exact strings, so renaming any of them breaks issued claims
            /// that carry the old value.
            /// </summary>
            public const string Mellerex = "Mellerex";
            public const string StressTest = "StressTest";
        }
    }
}
