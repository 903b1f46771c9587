// Stand-in for Dratavo.IdentityServer4's IClientStore (the maker's IdentityServer4 fork, which no registry serves):
// finds the OAuth client a token request names.
using System.Threading.Tasks;
using Dratavo.IdentityServer4.Models;

namespace Dratavo.IdentityServer4.Stores
{
    public interface IClientStore
    {
        Task<Client> FindClientByIdAsync(string clientId);
    }
}
