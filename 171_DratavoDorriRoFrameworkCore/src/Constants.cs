/*
 * Holds the routes for account callback, sign-in, sign-out, authorize and tunnel, and the names of the database connection strings.
 */
namespace Dratavo.DorriRo.Framework.Core
{
    public static class Constants
    {
        // Routes for the account controllers
        public const string MobiControlCallbackEndpoint = "/account/mobicontrol/callback";
        public const string LoginEndpoint = "/account/login";
        public const string LoginPortalEndpoint = $"{RouteConstants.BasePath}/login";
        public const string LogoutEndpoint = "/account/logout";
        public const string LogoutPortalEndpoint = $"{RouteConstants.BasePath}/signOut";

        /// <summary>
        /// Interpolated constants are resolved at compile time from RouteConstants.BasePath, so
        /// this one becomes "/sotixsight/account/login". LoginEndpoint and LogoutEndpoint carry no
        /// base path.
        /// </summary>
        public const string PrefixedLoginEndpoint = $"{RouteConstants.BasePath}{LoginEndpoint}";
        public const string PrefixedAuthorizeEndpoint = $"{RouteConstants.BasePath}/account/connect/authorize";

        public const string TunnelEndpoint = $"{RouteConstants.BasePath}/tunnel";

        // Names of the connection strings of the product's databases
        public const string SystemDatabaseConnection = "SystemDatabaseConnection";
        public const string InsightDwDatabaseConnection = "InsightDwDatabaseConnection";
        public const string InsightCookDatabaseConnection = "InsightCookDatabaseConnection";
    }
}
