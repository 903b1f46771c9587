namespace Dratavo.DorriRo.Framework.RestApi.Security
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Filters;
    using Dratavo.DorriRo.Framework.Security.Extensions;
    using Dratavo.DorriRo.Framework.Security.UserAccessControl;

    /// <summary>
    /// Validates if the user has general access permission.
    /// make sure the controller has the 'HasAnyGeneralAccessAttribute'
    /// </summary>
    public class HasAnyGeneralAccessFilter : IAsyncAuthorizationFilter
    {
        private readonly string[] supportedPermissions;
        private readonly IAccessControlService accessControlService;

        /// <summary>
        /// Initializes a new instance of the <see cref="HasAnyGeneralAccessFilter"/> class.
        /// </summary>
        /// <param name="accessControlService">The access control service.</param>
        /// <param name="permissions">The permissions.</param>
        public HasAnyGeneralAccessFilter(IAccessControlService accessControlService, params string[] permissions)
        {
            this.supportedPermissions = permissions;
            this.accessControlService = accessControlService;
        }

        /// <summary>
        /// Checks if the user is authorized or not, depending if the user has any of the general access permission.
        /// if it is not authorized it returns a forbidden status.
        /// </summary>
        /// <param name="context">The authorization filter context.</param>
        /// <exception cref="ArgumentNullException">Authorization context is null.</exception>
        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var principal = context.HttpContext?.User;
            if (principal?.Identity == null)
            {
                context.Result = new UnauthorizedResult();
                return;
            }

            if (principal.Identity.IsSystemAdministrator())
            {
                return;
            }

            var isAllowed = this.supportedPermissions.Length != 0
                ? await this.accessControlService.IsUserAllowed(principal.Identity, this.supportedPermissions)
                : await this.accessControlService.IsUserAllowed(principal.Identity);

            if (!isAllowed)
            {
                context.Result = new ForbidResult();
            }
        }
    }
}
