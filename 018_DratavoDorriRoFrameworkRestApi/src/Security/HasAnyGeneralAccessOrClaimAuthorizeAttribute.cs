namespace Dratavo.DorriRo.Framework.RestApi.Security
{
    using System.Security.Claims;
    using Microsoft.AspNetCore.Mvc;

    /// <summary>
    /// Indicates if system allows the caller to do the action based then
    /// the permission for the requested action and settings for the general resource and
    /// if the user has a specific claim (type and value). If the claim's type and value are not found,
    /// system will check for general access and return 403 to user if there is no match.
    /// 
    /// Use this attribute only when you want caller to be in a particular role and defined set of the permissions.
    /// if there is no permission found, you need to provide an alternative mechanism to handle the request.
    /// </summary>
    public sealed class HasAnyGeneralAccessOrClaimAuthorizeAttribute : TypeFilterAttribute
    {
        /// <summary>
        /// Initializes a new instance of the HasAnyGeneralAccessOrClaimAuthorizeAttribute.
        /// </summary>
        /// <param name="claimType">The claim type to check access.</param>
        /// <param name="claimValue">The claim value to check access.</param>
        /// <param name="permissions">The set of permissions.</param>
        public HasAnyGeneralAccessOrClaimAuthorizeAttribute(string claimType, string claimValue, params string[] permissions)
            : base(typeof(HasAnyGeneralAccessOrClaimAuthorizeFilter))
        {
            this.ClaimType = claimType;
            this.Claim = new Claim(this.ClaimType, claimValue);
            this.Arguments = new object[] { this.Claim, permissions };
        }

        /// <summary>
        /// Gets the claim.
        /// </summary>
        private Claim Claim { get; }

        /// <summary>
        /// Gets the claim type.
        /// </summary>
        private string ClaimType { get; }
    }
}
