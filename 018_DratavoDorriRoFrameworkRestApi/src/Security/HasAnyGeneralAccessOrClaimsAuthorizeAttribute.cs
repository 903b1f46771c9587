using System;
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;

namespace Dratavo.DorriRo.Framework.RestApi.Security
{
    /// <summary>
    /// Indicates if system allows the caller to do the action based then
    /// the permission for the requested action and settings for the general resource and
    /// if the user has a specific claim (type and value). If the claim's type and value are not found,
    /// system will check for general access and return 403 to user if there is no match.
    /// 
    /// Use this attribute only when you want caller to be in a particular role and defined set of the permissions.
    /// if there is no permission found, you need to provide an alternative mechanism to handle the request.
    /// </summary>
    public sealed class HasAnyGeneralAccessOrClaimsAuthorizeAttribute : TypeFilterAttribute
    {
        /// <summary>
        /// Initializes a new instance of the HasAnyGeneralAccessOrClaimsAuthorizeAttribute.
        /// </summary>
        /// <param name="claimTypes">The claim types to check access (all types should be in array format).</param>
        /// <param name="claimValues">The claim values to check access (all values should be in array format).</param>
        /// <param name="permissions">The set of permissions.</param>
        public HasAnyGeneralAccessOrClaimsAuthorizeAttribute(string[] claimTypes, string[] claimValues, params string[] permissions)
            : base(typeof(HasAnyGeneralAccessOrClaimAuthorizeFilter))
        {
            if (claimTypes.Length != claimValues.Length)
            {
                throw new ArgumentException("ClaimTypes and ClaimValues must have the same length.");
            }

            this.Claims = new Claim[claimTypes.Length];
            for (var i = 0; i < claimTypes.Length; i++)
            {
                this.Claims[i] = new Claim(claimTypes[i], claimValues[i]);
            }
            this.Arguments = new object[] { this.Claims, permissions };
        }

        /// <summary>
        /// Gets the claims.
        /// </summary>
        private Claim[] Claims { get; }
    }
}
