namespace Dratavo.DorriRo.Framework.RestApi.Security
{
    using Microsoft.AspNetCore.Mvc;

    /// <summary>
    /// Validates if the user is a Workflow Service
    /// </summary>
    public sealed class IsWorkflowServiceAttribute : TypeFilterAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IsWorkflowServiceAttribute"/> class.
        /// </summary>
        public IsWorkflowServiceAttribute() : base(typeof(IsWorkflowServiceFilter))
        {
        }
    }
}
