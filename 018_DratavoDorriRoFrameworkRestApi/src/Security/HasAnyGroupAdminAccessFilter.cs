using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using System;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Framework.RestApi.Security
{
    /// <summary>
    /// Validates if the user is a group admin of any group.
    /// </summary>
    public class HasAnyGroupAdminAccessFilter : IAsyncActionFilter
    {
        private readonly IAccessControlService accessControlService;

        /// <summary>
        /// Initializes a new instance of the HasAnyGroupAdminAccessFilter.
        /// </summary>
        /// <param name="accessControlService">The access control service.</param>
        public HasAnyGroupAdminAccessFilter(IAccessControlService accessControlService)
        {
            this.accessControlService = accessControlService;
        }

        /// <summary>
        /// Checks if the user is authorized or not, depending if the user is group admin at least of one group.
        /// If it is not authorized, it returns a forbidden status.
        /// </summary>
        /// <param name="context">The action executing context.</param>
        /// <param name="next">The action to be executed if user is authorized.</param>
        /// <returns>Task of execution.</returns>
        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            if (context is null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (next is null)
            {
                throw new ArgumentNullException(nameof(next));
            }

            var principal = context.HttpContext?.User;
            if (principal?.Identity is null)
            {
                context.Result = new UnauthorizedResult();
                return;
            }

            if (principal.Identity.IsSystemAdministrator())
            {
                await next();
                return;
            }

            var isAdmin = await this.accessControlService.IsGroupAdminOfAnyGroup(principal.Identity);
            if (!isAdmin)
            {
                context.Result = new ForbidResult();
                return;
            }

            await next();
        }
    }
}
