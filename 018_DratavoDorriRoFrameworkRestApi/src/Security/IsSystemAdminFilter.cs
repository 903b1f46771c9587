namespace Dratavo.DorriRo.Framework.RestApi.Security
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Filters;
    using Dratavo.DorriRo.Framework.Security.UserAccessControl;

    /// <summary>
    /// Validates if the user has the right permissions to access the system admin feature.
    /// </summary>
    public class IsSystemAdminFilter : IAsyncAuthorizationFilter
    {
        private readonly IAccessControlService accessControlService;


        /// <summary>
        /// Initializes a new instance of the IsSystemAdminFilter.
        /// </summary>
        /// <param name="accessControlService">The access control service.</param>
        public IsSystemAdminFilter(IAccessControlService accessControlService)
        {
            this.accessControlService = accessControlService;
        }

        /// <summary>
        /// Checks if the user is a system administrator or not.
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

            if (principal!=null && principal.HasClaim("SystemAdmin", "true"))
            {
                return;
            }

            var isAdmin = await this.accessControlService.IsUserSystemAdmin(principal.Identity);
            if (!isAdmin)
            {
               context.Result = new ForbidResult();
            }
        }
    }
}
