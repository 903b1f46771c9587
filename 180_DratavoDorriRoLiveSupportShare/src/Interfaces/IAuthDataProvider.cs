using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.Share.Interfaces
{
    /// <summary>
    /// Explicit public modifiers on interface members need C# 8 or later. GetPassword is
    /// synchronous, unlike GetAuthToken.
    /// </summary>
    public interface IAuthDataProvider
    {
        /// <returns>
        /// If <example> forciblyRefresh == false </example> then cached or new access token is returned.
        /// If <example> forciblyRefresh == true </example> then a new access token is returned.
        /// </returns>
        public Task<string> GetAuthToken(bool forciblyRefresh);

        /// <returns>
        /// Returns password that can be used for encrypting secrets that we don't want to store in-plain-text.
        /// </returns>
        public string GetPassword();
    }
}
