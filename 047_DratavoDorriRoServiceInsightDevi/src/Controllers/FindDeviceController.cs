/*
 * Serves find-device traffic over two channels: a WebSocket endpoint, and plain HTTP endpoints for
 * email history, home locations and profile reports. Each accepted socket is wrapped in a
 * connection that uses the injected find device service as its protocol. The connection manager
 * holds that connection and the requesting user for as long as the socket is processed. The email
 * history and report endpoints first require a SystemAdmin claim, while home locations are scoped
 * by the caller's public user id. Service results are returned as raw content strings.
 */
namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Controllers
{
    using System;
    using System.Net.WebSockets;
    using System.Security.Claims;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Mvc;
    using Dratavo.Comm;
    using Dratavo.DorriRo.Framework.RestApi.Security;
    using Dratavo.DorriRo.Framework.Security.Extensions;
    using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Models;
    using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

    /// <summary>
    /// Provides APIs for find device web socket connections.
    /// </summary>
    [Route("find-device")]
    [Authorize]
    [LicenseAuthorize]
    [ApiExplorerSettings(IgnoreApi = true)]
    public class FindDeviceController : ControllerBase
    {
        private readonly IFindDeviceService findDeviceService;
        private readonly IFindDeviceConnectionManager connectionManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="FindDeviceController" /> class.
        /// </summary>
        /// <param name="findDeviceService">The find device service.</param>
        /// <param name="connectionManager">The connection manager instance.</param>
        public FindDeviceController(IFindDeviceService findDeviceService, IFindDeviceConnectionManager connectionManager)
        {
            // Both dependencies are required; a missing registration fails here at construction
            // rather than on the first request.
            this.connectionManager = connectionManager ?? throw new ArgumentNullException(nameof(connectionManager));
            this.findDeviceService = findDeviceService ?? throw new ArgumentNullException(nameof(findDeviceService));
        }

        /// <summary>
        /// Gets the IP connections.
        /// </summary>
        /// <returns>The IP connections.</returns>
        [HttpGet]
        [HasAnyGeneralAccess("AccessFind")]
        public async Task Get()
        {
            if (HttpContext.WebSockets.IsWebSocketRequest)
            {
                // The socket and its connection are disposed when this block exits, which happens
                // after the finally block has unregistered the connection.
                using (WebSocket webSocket = await HttpContext.WebSockets.AcceptWebSocketAsync())
#pragma warning disable CS0618 // Type or member is obsolete
                using (WebSocketConnection connection = new WebSocketConnection(new ConnectionConfiguration() { Protocol = findDeviceService }))
#pragma warning restore CS0618 // Type or member is obsolete
                {
                    // AddConnection sits inside the try, so RemoveConnection in the finally runs
                    // even if registration or processing throws.
                    try
                    {
                        connectionManager.AddConnection(connection, User);
                        // Processing continues until the socket session ends, and the connection
                        // stays registered with the manager for that whole time.
                        await connection.Process(webSocket);
                    }
                    finally
                    {
                        connectionManager.RemoveConnection(connection);
                    }
                }
            }
            else
            {
                // A plain HTTP GET to this route gets 400 with an empty body.
                HttpContext.Response.StatusCode = 400; // BAD REQUEST
            }
        }

        /// <summary>
        /// Gets the email check history.
        /// </summary>
        /// <returns>The email check history.</returns>
        [HttpGet]
        [Route("email/history")]
        public IActionResult GetEmailHistory()
        {
            // Non-admin callers get 403 before the service is reached.
            if (!HasSystemAdminAccess())
            {
                return Forbid();
            }

            var emailHistory = findDeviceService.GetEmailHistory();
            return Content(emailHistory);
        }

        /// <summary>
        /// Gets the home locations.
        /// </summary>
        /// <param name="profileId">The profile identifier.</param>
        /// <returns>The home locations.</returns>
        [HttpGet]
        [Route("homelocations/{profileId}")]
        public IActionResult GetHomelocations(int profileId)
        {
            // Passing the caller's public id lets the service limit the home locations it returns
            // to what this user may see.
            var userId = User.Identity.GetUserInfoPublicId();
            var homeLocations = findDeviceService.GetHomeLocations(profileId, userId);

            return Content(homeLocations);
        }

        /// <summary>
        /// Creates the email history.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>The status.</returns>
        [HttpPost]
        [Route("email/history")]
        public IActionResult CreateEmailHistory([FromBody] FindDeviceEmailHistoryRequest request)
        {
            // The null check comes before the access check, so a missing body throws even for a
            // caller who is not an admin.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (!HasSystemAdminAccess())
            {
                return Forbid();
            }

            // Only three fields of the request are passed on, so any other property on the request
            // model is ignored.
            findDeviceService.LogEmailHistory(request.ProfileId, request.RiskType, request.SentAt);

            return Ok();
        }

        /// <summary>
        /// Gets the profile report.
        /// </summary>
        /// <param name="profileId">The profile identifier.</param>
        /// <param name="fromTime">The from time.</param>
        /// <returns>The status.</returns>
        [HttpGet]
        [Route("report/{profileId}")]
        public IActionResult GetProfileReport(int profileId, [FromQuery] DateTime fromTime)
        {
            if (!HasSystemAdminAccess())
            {
                return Forbid();
            }

            // fromTime is bound from the query string, and the report covers the given profile
            // from that time.
            var report = findDeviceService.GetProfileReport(profileId, fromTime);

            return Content(report);
        }

        private bool HasSystemAdminAccess()
        {
            var identity = User.Identity as ClaimsIdentity;

            // Access requires a claim of type SystemAdmin whose value is exactly "true", and an
            // identity that is not a ClaimsIdentity is always refused.
            return identity != null
                   && identity.HasClaim("SystemAdmin", "true");
        }
    }
}
