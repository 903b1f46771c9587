/*
 * Serves the sessions configuration over HTTP under the "configuration" route to authorized
 * callers. The read and update actions only forward to the injected configuration service and pass
 * along the request's cancellation token.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dratavo.Mellerex.Configuration.Interfaces;
using Dratavo.Mellerex.Configuration.Models;

namespace Dratavo.Mellerex.Integration.Xds.Controllers
{


    [Authorize]
    [Route("configuration")]
    public class ChatConfigurationController : System.Web.Http.ApiController
    {
        private IConfigurationService chatConfigurationService;

        public ChatConfigurationController(IConfigurationService chatConfigurationService)
        {
            this.chatConfigurationService = chatConfigurationService;
        }

        [HttpGet("sessions")]
        [ProducesResponseType(typeof(SessionsConfiguration), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetSessionsConfiguration(CancellationToken cancellationToken)
        {
            var sessionsConfiguration = await chatConfigurationService.GetSessionsConfigurationAsync(cancellationToken);
            return Ok(sessionsConfiguration);
        }


        /// <summary>
        /// Returns no body. The 200 response depends on the update call completing, and any
        /// exception from the service propagates unhandled.
        /// </summary>
        [HttpPost("sessions")]
        [ProducesResponseType(StatusCodes.Status200OK)]

        public async Task UpdateSessionsConfiguration([FromBody] SessionsConfiguration configuration, CancellationToken cancellationToken)
        {
            await chatConfigurationService.UpdateSessionsConfigurationAsync(configuration, cancellationToken);
        }
    }
}
