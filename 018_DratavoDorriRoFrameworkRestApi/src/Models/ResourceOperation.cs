namespace Dratavo.DorriRo.Framework.RestApi.Models
{
    /// <summary>
    /// Resource operations.
    /// </summary>
    public enum ResourceOperation
    {
        /// <summary>
        /// Create resources.
        /// </summary>
        Create,

        /// <summary>
        /// Update resources.
        /// </summary>
        Update,

        /// <summary>
        /// Delete resources.
        /// </summary>
        Delete,

        /// <summary>
        /// Execute an action on resources.
        /// </summary>
        Execute,

        /// <summary>
        /// Modify resources.
        /// </summary>
        Modify,
    }
}
