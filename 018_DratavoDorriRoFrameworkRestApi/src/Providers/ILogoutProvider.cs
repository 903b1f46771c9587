namespace Dratavo.DorriRo.Framework.RestApi.Providers
{
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Http;

    /// <summary>
    /// Logout provider.
    /// </summary>
    public interface ILogoutProvider
    {
        /// <summary>
        /// Signs out the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="clientId">The client identifier.</param>
        Task<string> SignOut(HttpContext context, string clientId = null);
    }
}
