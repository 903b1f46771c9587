// Stand-in for Dratavo.IdentityServer4's ISigningCredentialStore (the maker's IdentityServer4 fork, which no registry serves):
// gives the credentials tokens are signed and validated with.
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;

namespace Dratavo.IdentityServer4.Stores
{
    /// <summary>
    /// Gives the credentials tokens are signed and validated with.
    /// </summary>
    public interface ISigningCredentialStore
    {
        Task<SigningCredentials> GetSigningCredentialsAsync();
    }
}
