namespace Dratavo.DorriRo.Framework.RestApi.Security
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using Microsoft.AspNetCore.Mvc;
    using System.Security.Claims;

    /// <summary>
    /// This class is used for checking a user is has the specified claim type and value. 
    /// If the user doesn't have any of the in the received claims it will return a forbidden response 403.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    [ExcludeFromCodeCoverage]
    public sealed class ClaimAuthorizeAttribute : TypeFilterAttribute
    {
        /// <summary>
        /// initializes a new instance of the ClaimAuthorizeAttribute.
        /// </summary>
        /// <param name="claimType">The claim type to check access.</param>
        /// <param name="claimValue">The claim value to check access.</param>
        public ClaimAuthorizeAttribute(string claimType, string claimValue)
            : base(typeof(ClaimAuthorizeFilter))
        {
            this.ClaimType = claimType;
            this.ClaimValues = new ReadOnlyCollection<string>(new[] { claimValue });
            this.Claim = new Claim(this.ClaimType, claimValue);
            this.Arguments = new object[] { this.Claim };
        }

        /// <summary>
        /// Gets the claim.
        /// </summary>
        public Claim Claim { get; }

        /// <summary>
        /// Gets the claim type.
        /// </summary>
        public string ClaimType { get; }

        /// <summary>
        /// Gets the claim values.
        /// </summary>
        public ReadOnlyCollection<string> ClaimValues { get; }
    }
}
