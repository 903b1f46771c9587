namespace Dratavo.DorriRo.Framework.RestApi.Security
{
    using System;
    using System.Security.Claims;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Filters;
    using Dratavo.DorriRo.Framework.Security.UserAccessControl;

    /// <summary>
    /// This class is used for checking a user is has the specified claim type and value or is system administrator.
    /// If the user doesn't have any of the in the received claims it will return a forbidden response 403.
    /// </summary>
    public class IsSystemAdminOrClaimAuthorizeFilter : IAsyncAuthorizationFilter
    {
        private readonly Claim claim;

        private readonly IAccessControlService accessControlService;

        /// <summary>
        /// Initializes a new instance of the IsSystemAdminOrClaimAuthorizeFilter.
        /// </summary>
        /// <param name="accessControlService">The acess control service.</param>
        /// <param name="claim">The claim to check.</param>
        public IsSystemAdminOrClaimAuthorizeFilter(IAccessControlService accessControlService, Claim claim)
        {
            this.accessControlService = accessControlService;
            this.claim = claim;
        }

        /// <summary>
        /// This method is called when the User has been authorized.
        /// </summary>
        /// <param name="context">The authorization filter context.</param>
        /// <exception cref="ArgumentNullException">context</exception>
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
            if (await this.accessControlService.IsUserSystemAdmin(principal.Identity))
            {
                return;
            }
            if (!principal.HasClaim(this.claim.Type, this.claim.Value))
            {
                context.Result = new ForbidResult();
            }
        }
    }
}
