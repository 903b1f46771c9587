namespace Dratavo.DorriRo.Framework.RestApi.Security
{
    using System.Security.Claims;
    using Microsoft.AspNetCore.Mvc;

    /// <summary>
    /// This attribute class is used for checking a user is has the specified claim type and value 
    /// or is the system administrator. 
    /// </summary>
    public sealed class IsSystemAdminOrClaimAuthorizeAttribute : TypeFilterAttribute
    {
        /// <summary>
        /// Initializes a new instance of the IsSystemAdminOrClaimAuthorizeAttribute.
        /// </summary>
        /// <param name="claimType">The claim type to check access.</param>
        /// <param name="claimValue">The claim value to check access.</param>
        public IsSystemAdminOrClaimAuthorizeAttribute(string claimType, string claimValue)
            : base(typeof(IsSystemAdminOrClaimAuthorizeFilter))
        {
            this.ClaimType = claimType;
            this.Claim = new Claim(this.ClaimType, claimValue);
            this.Arguments = new object[] { this.Claim };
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
