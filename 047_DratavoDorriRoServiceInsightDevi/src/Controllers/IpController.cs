namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Controllers
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Mvc;
    using Dratavo.DorriRo.Framework.RestApi.Security;
    using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services;

    /// <summary>
    /// Handles requests related to IP ranges.
    /// </summary>
    [Route("ip")]
    [Authorize]
    [LicenseAuthorize]
    [HasAnyGeneralAccess("AccessVPN")]
    [ApiExplorerSettings(IgnoreApi = true)]
    public class IpController : ApiControllerBase
    {
        private IpService service;

        /// <summary>
        /// Initializes a new instance of the <see cref="IpController"/> class.
        /// </summary>
        /// <param name="service">The service injected by Unity.</param>
        public IpController(IpService service)
        {
            this.service = service;
        }

        /// <summary>
        /// Gets the current mapping of IPs to locations.
        /// </summary>
        /// <returns>The list of all IP mappings.</returns>
        [HttpGet]
        [Route("mappings")]
        public IActionResult GetMappings()
        {
            // Returns the stored IP-to-location mappings as a string body.
            var mappings = this.service.GetMappings();

            return Content(mappings);
        }

        /// <summary>
        /// Updates the mapping of IPs to locations.
        /// This operation is idempotent; it accepts IP mapping as a file while ignoring repetitions in the inputs.
        /// </summary>
        /// <returns>The HTTP response.</returns>
        [HttpPost]
        [Route("mappings")]
        public async Task<IActionResult> UpdateMappings()
        {
            // The whole body is read as text before parsing, so a large upload is held fully in
            // memory.
            var requestContent = await this.Request.Content.ReadAsStringAsync();

            try
            {
                // Any exception while parsing or storing becomes a 400 carrying the exception
                // message, so bad file content is reported to the caller rather than raised as a
                // 500.
                var result = this.service.UpdateMappings(requestContent);

                return Content(result);
            }
            catch (Exception e)
            {
                return ResponseMessage(this.Request.CreateResponse(HttpStatusCode.BadRequest, e.Message));
            }
        }

        /// <summary>
        /// Gets the IP port mapping.
        /// </summary>
        /// <returns>IP port mapping</returns>
        [HttpGet]
        [Route("ports")]
        public IActionResult GetPortMapping()
        {
            var ports = this.service.GetPorts();

            return Content(ports);
        }

        /// <summary>
        /// Update the port mapping file.
        /// </summary>
        /// <returns>HTTP response</returns>
        [HttpPost]
        [Route("ports")]
        public async Task<IActionResult> UpdatePortMapping()
        {
            // Same flow as the mapping upload: the raw body is read as text and handed to the
            // service unparsed.
            var requestContent = await this.Request.Content.ReadAsStringAsync();

            try
            {
                var result = this.service.UpdatePorts(requestContent);

                return Content(result);
            }
            catch (Exception e)
            {
                // Service failures on the port file are also returned as 400 with the exception
                // message.
                return ResponseMessage(this.Request.CreateResponse(HttpStatusCode.BadRequest, e.Message));
            }
        }
    }
}
