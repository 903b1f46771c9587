/*
 * Hosts the find-device WebSocket channel and a few HTTP reads and writes around it. A WebSocket
 * request is accepted and wrapped in a WebSocketConnection whose protocol is the find-device
 * service. The connection is registered with the connection manager under the current user and
 * processed until it ends, then unregistered in a finally block. Email history and profile reports
 * require the SystemAdmin claim with value "true", checked inside the controller rather than by an
 * attribute. Home locations are looked up with the caller's public user id.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dratavo.HelpDesk.Framework.RestApi.Security;
using Dratavo.HelpDesk.Framework.Security.Extensions;
using Dratavo.Insight.DeviceAnalysis.Api.Models;
using Dratavo.Insight.DeviceAnalysis.Lib.Services.FindDevice;
using System;
using System.Net.WebSockets;
using System.Threading.Tasks;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Dratavo.Comm;

namespace Dratavo.Insight.DeviceAnalysis.Api.Controllers
{
    [ApiExplorerSettings(IgnoreApi = true)]
    [Authorize]
    [LicenseAuthorize]
    [Route("find-device")]
    public class FindDeviceController : ControllerBase
    {
        private readonly IFindDeviceService findDeviceService;
        private readonly IFindDeviceConnectionManager connectionManager;

        public FindDeviceController(
            IFindDeviceService findDeviceService,
            IFindDeviceConnectionManager connectionManager)
        {
            this.connectionManager = connectionManager ?? throw new ArgumentNullException(nameof(findDeviceService));
            this.findDeviceService = findDeviceService ?? throw new ArgumentNullException(nameof(findDeviceService));
        }

        [HttpGet]
        [HasAnyGeneralAccess("AccessFind")]
        public async Task Get()
        {
            // A plain HTTP GET on this route gets 400 with no body, since only WebSocket requests
            // are handled.
            if (HttpContext.WebSockets.IsWebSocketRequest)
            {
                // Both using declarations are disposed at the end of the if block, connection
                // first and socket second, after the finally block has removed the connection.
                using var webSocket = await HttpContext.WebSockets.AcceptWebSocketAsync();
                var configuration = new ConnectionConfiguration { Protocol = findDeviceService };
                using var connection = new WebSocketConnection(configuration);
                try
                {
                    // Registration happens inside the try, so the finally block unregisters the
                    // connection even if adding or processing throws.
                    connectionManager.AddConnection(connection, User);
                    await connection.Process(webSocket);
                }
                finally
                {
                    connectionManager.RemoveConnection(connection);
                }
            }
            else
            {
                HttpContext.Response.StatusCode = 400;
            }
        }

        [HttpGet]
        [Route("email/history")]
        public IActionResult GetEmailHistory()
        {
            if (!IsCurrentUserAnAdmin())
            {
                return Forbid();
            }

            var result = findDeviceService.GetEmailHistory();
            return Content(result);
        }

        [HttpGet]
        [Route("homelocations/{profileId}")]
        public IActionResult GetHomelocations(int profileId)
        {
            var userId = User.Identity.GetUserInfoPublicId();
            var result = findDeviceService.GetHomeLocations(profileId, userId);
            return Content(result);
        }

        [HttpPost]
        [Route("email/history")]
        public IActionResult CreateEmailHistory([FromBody] FindDeviceEmailHistoryRequest request)
        {
            // A missing body throws before the admin check runs, so a non-admin who sends no body
            // gets an exception rather than 403.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (!IsCurrentUserAnAdmin())
            {
                return Forbid();
            }

            findDeviceService.LogEmailHistory(request.ProfileId, request.RiskType, request.SentAt);
            return Ok();
        }

        [HttpGet]
        [Route("report/{profileId}")]
        public IActionResult GetProfileReport(int profileId, [FromQuery] DateTime fromTime)
        {
            if (!IsCurrentUserAnAdmin())
            {
                return Forbid();
            }

            var report = findDeviceService.GetProfileReport(profileId, fromTime);
            return Content(report);
        }

        private bool IsCurrentUserAnAdmin()
        {
            // The direct cast throws if the identity is not a ClaimsIdentity, while a null
            // identity yields false. HasClaim requires the value to match "true" exactly, the same
            // claim BatchImportController puts into its token.
            var claimsIdentity = (ClaimsIdentity)User.Identity;
            return claimsIdentity != null && claimsIdentity.HasClaim("SystemAdmin", "true");
        }
    }
}
