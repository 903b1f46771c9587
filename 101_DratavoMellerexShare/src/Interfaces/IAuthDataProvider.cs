/*
 * Supplies an auth token, optionally forcing a refresh, and a password.
 */
namespace Dratavo.Mellerex.Share.Interfaces
{
    using System.Threading.Tasks;

    public interface IAuthDataProvider
    {
        Task<string> GetAuthToken(bool forciblyRefresh);
        string GetPassword();
    }
}
