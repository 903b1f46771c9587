namespace Dratavo.DorriRo.Framework.RestApi.Security
{
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Filters;
    using System;
    using System.Security.Claims;

    /// <summary>
    /// This class is used for checking a user is has the specified claim type and value. 
    /// If the user doesn't have any of the in the received claims it will return a forbidden response 403.
    /// </summary>
    public class ClaimAuthorizeFilter : IAuthorizationFilter
    {
        private readonly Claim claim;

        /// <summary>
        /// initializes a new instance of the ClaimAuthorizeFilter.
        /// </summary>
        /// <param name="claim">The claim to check.</param>
        public ClaimAuthorizeFilter(Claim claim)
        {
            this.claim = claim;
        }

        /// <summary>
        /// This method is called when the User has been authorized.
        /// </summary>
        /// <param name="context">The authorization filter context.</param>
        /// <exception cref="ArgumentNullException">context</exception>
        public void OnAuthorization(AuthorizationFilterContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var hasClaim = context.HttpContext?.User?.HasClaim(this.claim.Type, this.claim.Value);
            if (!hasClaim.GetValueOrDefault())
            {
                context.Result = new ForbidResult();
            }
        }
    }
}
