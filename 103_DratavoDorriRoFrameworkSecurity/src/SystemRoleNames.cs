namespace Dratavo.DorriRo.Framework.Security
{
    /// <summary>
    /// Roles held by the product's own services rather than by users.
    /// </summary>
    public enum SystemRoleNames
    {
        WorkflowService,
    }
}
