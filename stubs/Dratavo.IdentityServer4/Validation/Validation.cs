// Stand-in for Dratavo.IdentityServer4's validation types (the maker's IdentityServer4 fork, which no registry serves):
// secret checks, the resource owner's user name and password check, and what a validated token request holds.
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using Dratavo.IdentityServer4.Models;

namespace Dratavo.IdentityServer4.Validation
{
    public class SecretValidationResult
    {
        public bool Success { get; set; }
        public bool IsError { get; set; }
        public string Error { get; set; }
        public string ErrorDescription { get; set; }
    }

    public interface ISecretValidator
    {
        Task<SecretValidationResult> ValidateAsync(IEnumerable<Secret> secrets, ParsedSecret parsedSecret);
    }

    public class ResourceValidationResult
    {
        public ICollection<string> ScopeValues { get; set; } = new List<string>();
    }

    public class ValidatedRequest
    {
        public Client Client { get; set; }
        public string ClientId { get; set; }
        public string GrantType { get; set; }
        public ClaimsPrincipal Subject { get; set; }
    }

    /// <summary>
    /// The outcome of a grant check: a subject, or an error such as "invalid_grant".
    /// </summary>
    public class GrantValidationResult
    {
        public GrantValidationResult(string error, string errorDescription = null)
        {
            IsError = true;
            Error = error;
            ErrorDescription = errorDescription;
        }

        public GrantValidationResult(string subject, string authenticationMethod, IEnumerable<Claim> claims = null)
        {
            var all = new List<Claim> { new Claim("sub", subject), new Claim("amr", authenticationMethod) };
            all.AddRange(claims ?? new Claim[0]);
            Subject = new ClaimsPrincipal(new ClaimsIdentity(all, authenticationMethod));
        }

        public bool IsError { get; }
        public string Error { get; }
        public string ErrorDescription { get; }
        public ClaimsPrincipal Subject { get; }
    }

    public class ResourceOwnerPasswordValidationContext
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public ValidatedRequest Request { get; set; }
        public GrantValidationResult Result { get; set; } = new GrantValidationResult("invalid_grant");
    }

    public interface IResourceOwnerPasswordValidator
    {
        Task ValidateAsync(ResourceOwnerPasswordValidationContext context);
    }
}
