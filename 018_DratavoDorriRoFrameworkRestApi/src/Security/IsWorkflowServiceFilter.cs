namespace Dratavo.DorriRo.Framework.RestApi.Security
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Filters;
    using Dratavo.DorriRo.Framework.Security.Extensions;
    using Dratavo.DorriRo.Framework.Security.UserAccessControl;

    /// <summary>
    /// IsWorkflowServiceFilter class
    /// </summary>
    public class IsWorkflowServiceFilter : IAsyncAuthorizationFilter
    {
        private readonly IAccessControlService accessControlService;

        /// <summary>
        /// Initializes a new instance of the IsWorkflowServiceFilter.
        /// </summary>
        /// <param name="accessControlService">The access control service.</param>
        public IsWorkflowServiceFilter(IAccessControlService accessControlService)
        {
            this.accessControlService = accessControlService;
        }

        /// <summary>
        /// Checks if the user is a workflow service; otherwise the user must be a system administrator.
        /// If it is not authorized, it returns a forbidden status.
        /// </summary>
        /// <param name="context">The authorization filter context.</param>
        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            if (context is null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var principal = context.HttpContext?.User;

            if (context.HttpContext is null || principal?.Identity is null)
            {
                context.Result = new ForbidResult();
            }
            else if (!principal.Identity.IsWorkflowService())
            {
                var admin = new IsSystemAdminFilter(this.accessControlService);
                await admin.OnAuthorizationAsync(context);
            }
        }
    }
}
