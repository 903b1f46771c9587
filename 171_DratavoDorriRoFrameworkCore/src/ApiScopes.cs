namespace Dratavo.DorriRo.Framework.Core
{
    /// <summary>
    /// Available OAuth 2.0 API Scopes
    /// </summary>
    public static class ApiScopes
    {
        // OAuth_ApiScopesValidation - Ensure that the documentation on Constructs/Configs/OAuth 
        // is updated when adding or changing a value on this class.

        public const string McpScope = "mcp_scope";
    }
}
