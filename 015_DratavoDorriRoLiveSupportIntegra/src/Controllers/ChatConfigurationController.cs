/*
 * Serves the `configuration/sessions` endpoint over the injected configuration service: GET
 * returns the stored sessions configuration and POST replaces it. When the service reports an
 * empty configuration, GET still answers 200 with the configuration body but adds an
 * `X-Mc-Unsupported: true` header.
 */
using System.Threading;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.LiveSupport.Configuration.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.Configuration.Abstractions.Models;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Dratavo.DorriRo.LiveSupport.Integration.Xds.Controllers
{
    [Authorize]
    [Route("configuration")]    
    public class ChatConfigurationController : System.Web.Http.ApiController
    {
        private IConfigurationService _chatConfigurationService;

        public ChatConfigurationController(IConfigurationService chatConfigurationService)
        {
            _chatConfigurationService = chatConfigurationService;
        }

        [HttpGet("sessions")]
        [ProducesResponseType(typeof(SessionsConfiguration),
            StatusCodes.Status200OK)]
        public async Task<IActionResult> GetSessionsConfiguration(CancellationToken cancellationToken)
        {
            var response = await _chatConfigurationService.GetSessionsConfigurationAsync(cancellationToken);
            // Only the header marks the empty case; the status code and body shape stay the same,
            // so clients must check the header to tell the difference.
            if(response.emptyConfig)
            {
                base.Context.Response.Headers
                             .Append("X-Mc-Unsupported", "true");
            }

            return Ok(response.config);
        }

        [HttpPost("sessions")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        public async Task UpdateSessionsConfiguration([FromBody] SessionsConfiguration configuration, CancellationToken cancellationToken)
        {
            // The update is awaited without a try/catch, so any failure from the service
            // propagates out of the action instead of being reported as 200.
            await _chatConfigurationService.UpdateSessionsConfigurationAsync(configuration, cancellationToken);
        }
    }
}
