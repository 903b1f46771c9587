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
