namespace Dratavo.DorriRo.Framework.Security.Models.AccessControl
{
    /// <summary>
    /// Permissions on a resource, by the id the role service reports them with.
    /// </summary>
    public enum Permission
    {
        CreateConversation,
    }
}
