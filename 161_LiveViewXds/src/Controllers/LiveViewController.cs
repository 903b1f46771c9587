/*
 * Serves LiveView over two routes on the same path. A GET is upgraded to a WebSocket and handed to
 * a WebSocketConnection that uses the injected service as its protocol. A POST validates a JSON
 * query request and runs it through the service's ApiQuery. While a socket is being processed, its
 * connection is mapped to the authenticated user in a static map shared by all controller
 * instances, so other code can resolve the user with GetUserByConnection. The entry is removed
 * when processing ends, even if processing fails.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.WebSockets;
using System.Security.Principal;
using System.Threading.Tasks;
using LiveView.Xds.DTO;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dratavo.Comm;
using Dratavo.HelpDesk.Framework.RestApi.Security;
using Dratavo.HelpDesk.Framework.SelfHost;
using Dratavo.HelpDesk.Framework.SelfHost.Swagger;

namespace LiveView.Xds.Controllers
{
    [Authorize]
    public sealed class LiveViewController : ControllerBase
    {
        /// <summary>
        /// Static because a controller instance lives for one request, while lookups must reach
        /// connections opened by any request; an entry exists only while that connection's Process
        /// call is running.
        /// </summary>
        private static readonly ConcurrentDictionary<IConnection, IPrincipal> connectionUserMap = new ConcurrentDictionary<IConnection, IPrincipal>();

        private readonly ILiveViewService service;

        public LiveViewController(ILiveViewService service)
        {
            this.service = service ?? throw new ArgumentNullException(nameof(service));
        }

        public static IPrincipal GetUserByConnection(IConnection connection)
        {

            // Returns null for a connection that was never registered or whose socket request has
            // already finished.
            return connectionUserMap.TryGetValue(connection, out var user) ? user : null;
        }

        [HttpGet]
        [Route("liveview")]
        [ConditionalApiExplorerSettings]
        [HasAnyGeneralAccess("AccessLV",
            "ManageSharedTopicAccess",
            "ManageAgentPermission")]
        public async Task Get()
        {
            // A plain HTTP GET to this route gets status 400 with an empty body.
            if (!HttpContext.WebSockets.IsWebSocketRequest)
            {
                HttpContext.Response.StatusCode = (int)HttpStatusCode.BadRequest;
                return;
            }

            using var webSocket = await HttpContext.WebSockets.AcceptWebSocketAsync();
            // The service can serve as the protocol because ILiveViewService extends
            // IProtocolHandler.
            var configuration = new ConnectionConfiguration { Protocol = service };

            using var connection = new WebSocketConnection(configuration);
            try
            {
                // Registered before Process starts, so lookups made while messages are handled can
                // find the user; TryAdd leaves an existing entry untouched on a duplicate key.
                connectionUserMap.TryAdd(connection, User);
                // Completes only when the connection stops processing, so the map entry lasts for
                // the socket's lifetime.
                await connection.Process(webSocket);
            }
            finally
            {
                // Runs even when Process throws, so failed sockets leave no stale user mapping
                // behind.
                connectionUserMap.TryRemove(connection, out _);
            }
        }

        [HttpPost]
        [HasAnyGeneralAccess("AccessLV")]
        [Route("liveview")]
        [ApiExplorerSettings(IgnoreApi = false)]
        public async Task<IActionResult> RunQuery([FromBody] ApiQueryRequest req)
        {
            // Null when the body is absent or could not be bound to ApiQueryRequest.
            if (req == null)
            {
                return BadRequest("Invalid payload.");
            }

            try
            {
                if (string.IsNullOrWhiteSpace(req.Query))
                {
                    return BadRequest("The 'query' field is required.");
                }

                // Waiting times are optional, but if any are sent, both keys must be present. For
                // example, {"XDS_wait": 5} fails on the missing LANDANIX_wait; other keys are not
                // checked and are passed through.
                if (req.WaitingTimes != null)
                {
                    string[] requiredKeys = ["XDS_wait", "LANDANIX_wait"];
                    foreach (var key in requiredKeys)
                    {
                        if (!req.WaitingTimes.TryGetValue(key, out int value))
                        {
                            return BadRequest($"Missing or invalid waiting time for '{key}'. Each key must have an integer value.");
                        }

                        // Zero and negative values are rejected, e.g. {"XDS_wait": 0,
                        // "LANDANIX_wait": 3} returns 400 for XDS_wait.
                        if (value <= 0)
                        {
                            return BadRequest($"Invalid waiting time value for '{key}'. It must be a positive integer.");
                        }
                    }
                }

                // An omitted IncludeOffline flag is treated as false.
                var includeOffline = req.IncludeOffline ?? false;
                var apiKey = req.AzureSharedKey;
                var response = await service.ApiQuery(req.Query, User, req.WaitingTimes, includeOffline, apiKey);
                return Ok(response);
            }
            catch (ArgumentException ex)
            {
                // ArgumentNullException and other ArgumentException subtypes also land here; any
                // exception not caught by these two handlers gets a generic 500 with no detail.
                return BadRequest(ErrorSanitizer.Sanitize(ex));
            }
            catch (InvalidOperationException ex)
            {
                return BadRequest(ErrorSanitizer.Sanitize(ex));
            }
            catch (Exception)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, "Internal server error.");
            }
        }
    }
}
