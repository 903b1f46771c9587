namespace Dratavo.DorriRo.Framework.RestApi.Security
{
    using System;
    using System.Linq;
    using System.Security.Claims;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Filters;
    using Dratavo.DorriRo.Framework.Security.Extensions;
    using Dratavo.DorriRo.Framework.Security.UserAccessControl;
    using Extensions;

    /// <summary>
    /// 1- Checks if the user has HasAnyGeneralAccess permission, Otherwise
    /// 2- If the user doesn't have any of the in the received claims it will return a forbidden response 403.
    /// </summary>
    public class HasAnyGeneralAccessOrClaimAuthorizeFilter : IAsyncAuthorizationFilter
    {
        private readonly IAccessControlService accessControlService;
        private readonly Claim[] claims;
        private readonly string[] permissions;
        
        /// <summary>
        /// Initializes a new instance of the HasAnyGeneralAccessOrClaimAuthorizeFilter.
        /// </summary>
        /// <param name="accessControlService">The access control service.</param>
        /// <param name="claims">The set of claim type and claim value.</param>
        /// <param name="permissions">The set of permissions.</param>
        public HasAnyGeneralAccessOrClaimAuthorizeFilter(IAccessControlService accessControlService, Claim[] claims, params string[] permissions)
        {
            this.accessControlService = accessControlService;
            this.claims = claims;
            this.permissions = permissions;
        }
        
        /// <summary>
        /// Initializes a new instance of the HasAnyGeneralAccessOrClaimAuthorizeFilter.
        /// </summary>
        /// <param name="accessControlService">The access control service.</param>
        /// <param name="claim">The claim to check access.</param>
        /// <param name="permissions">The set of permissions.</param>
        public HasAnyGeneralAccessOrClaimAuthorizeFilter(IAccessControlService accessControlService, Claim claim, params string[] permissions)
            :this(accessControlService, [claim], permissions)
        {
        }

        /// <summary>
        /// This method is called when the User has been authorized.
        /// </summary>
        /// <param name="context">The authorization filter context.</param>
        /// <exception cref="ArgumentNullException">context</exception>
        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            ArgumentNullException.ThrowIfNull(context);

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

            var isAssumeRoleAuthenticated = (!string.IsNullOrEmpty(context.HttpContext.GetXDeviceIdHeaderOrQueryValue()) &&
                                             principal.Identity.HasAssumeRoleClaim());
            var isAllowed = await this.accessControlService.IsUserAllowed(principal.Identity, this.permissions) || isAssumeRoleAuthenticated;
            
            var hasClaim = this.claims.Any(claim => principal.HasClaim(claim.Type,claim.Value));
            
            if (!isAllowed && !hasClaim)
            {
                context.Result = new ForbidResult();
            }
        }
    }
}
