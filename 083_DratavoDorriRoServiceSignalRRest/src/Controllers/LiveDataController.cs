using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.RestApi.Controllers;
using Dratavo.DorriRo.Framework.RestApi.Security;

namespace Dratavo.DorriRo.Service.SignalR.RestApi.Controllers
{
    /// <summary>
    /// Hidden from API docs; callers need both a license and a signed-in user.
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("")]
    [LicenseAuthorize]
    [Authorize]
    public sealed class LiveDataController : BasicController
    {
        public LiveDataController(IClientCredentialsProvider clientCredentialsProvider)
        {
            this.clientCredentialsProvider = clientCredentialsProvider;
        }

        /// <summary>
        /// Generates API token for authorizing on SignalR API.
        /// </summary>
        /// <remarks>
        /// This method should be called by user with regular JWT token. The result of this method
        /// should be used to connect to SignalR API. Short-term password expires in few seconds after it was requested,
        /// so generated token should be used immediately.
        /// </remarks>
        /// <returns>Short-term password</returns>
        [HttpGet]
        [Route("stp")]
        [Produces("application/json")]
        public string GetShortTermPassword()
        {
            log.TraceBegin();

            // The password is tied to the calling user and is expected to be presented when the
            // live connection opens.
            var password = clientCredentialsProvider.GetShortTermPassword(User);

            log.TraceEnd();

            return password;
        }

        #region privates

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(LiveDataController));
        private readonly IClientCredentialsProvider clientCredentialsProvider;

        #endregion
    }
}
