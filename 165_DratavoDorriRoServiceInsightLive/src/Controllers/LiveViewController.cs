/*
 * Accepts authenticated WebSocket connections on "liveview" and also serves a POST endpoint on the
 * same route that checks a query body before passing it on. Each accepted socket gets a new
 * WebSocketConnection, and the injected live-view service acts as that connection's protocol. The
 * static connection map is shared by every controller instance. A connection's entry is added
 * before processing starts and removed once processing ends. This means GetUserByConnection can
 * only resolve the caller while that connection is still being processed.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Dratavo.Comm;
using Dratavo.DorriRo.Framework.SelfHost.Swagger;
using System;
using System.Collections.Concurrent;
using System.Security.Principal;
using System.Threading.Tasks;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.DTO;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.Controllers
{
    [Authorize]
    public sealed class LiveViewController : ControllerBase
	{
		/// <summary>
		/// The map is static so that it outlives a single request's controller instance. Other code
		/// can then map a connection back to its user through GetUserByConnection.
		/// </summary>
		private static readonly ConcurrentDictionary<IConnection, IPrincipal> s_connections = new ConcurrentDictionary<IConnection, IPrincipal>();

        private readonly ILiveViewService m_service;

        public LiveViewController(ILiveViewService service)
        {
            m_service = service ?? throw new ArgumentNullException(nameof(service));
        }


        /// <summary>
        /// Returns null for a connection that isn't registered. That covers one whose processing
        /// has finished, or one that was never accepted by Get.
        /// </summary>
        public static IPrincipal GetUserByConnection(IConnection connection)
		{
			if (!s_connections.TryGetValue(connection, out var principal))
			{
				return null;
			}

			return principal;
		}

		[HttpGet]
		[Route("liveview")]
		[ConditionalApiExplorerSettings]
		public async Task Get()
		{
			// A plain GET without a WebSocket upgrade gets a 400 response and nothing else.
			if (HttpContext.WebSockets.IsWebSocketRequest)
			{
				using (var webSocket = await HttpContext.WebSockets.AcceptWebSocketAsync())
				{
					var config = new ConnectionConfiguration
					{
						Protocol = m_service
					};

					using (var connection = new WebSocketConnection(config))
					{
						try
						{
							// The user is registered before Process runs, so it can be looked up
							// for the whole time the connection is being handled.
							s_connections.TryAdd(connection, User);
							await connection.Process(webSocket);
						}
						finally
						{
							// Removal sits in finally so the entry is dropped even if Process
							// throws, and the map never keeps connections that have ended.
							s_connections.TryRemove(connection, out _);
						}
					}
				}
			}
			else
			{
				HttpContext.Response.StatusCode = 400;
			}
		}

        [HttpPost]
        [Route("liveview")]
        [ApiExplorerSettings(IgnoreApi = false)]
        public async Task<IActionResult> RunQuery([FromBody] ApiQueryRequest req)
        {
            if (req is null)
            {
                return BadRequest("Invalid payload.");
            }

            try
            {
                if (string.IsNullOrWhiteSpace(req.Query))
                {
                    return BadRequest("The 'query' field is required.");
                }

                // Both keys are required only when WaitingTimes is sent; a null map skips the
                // check. For example, {"XDS_wait":5} is rejected with a 400 naming LANDANIX_wait.
                // Extra keys pass through unchecked.
                string[] requiredKeys = new[] { "XDS_wait", "LANDANIX_wait" };

                if (req.WaitingTimes != null)
                {
                    foreach (var key in requiredKeys)
                    {
                        if (!req.WaitingTimes.TryGetValue(key, out var value))
                        {
                            return BadRequest($"Missing or invalid waiting time for '{key}'. Each key must have an integer value.");

                        }

                        // Zero counts as invalid, so {"XDS_wait":0,"LANDANIX_wait":3} is rejected
                        // on XDS_wait.
                        if (value <= 0)
                        {
                            return BadRequest($"Invalid waiting time value for '{key}'. It must be a positive integer.");
                        }
                    }
                }

                // Optional
                var includeOffline = req.IncludeOffline ?? false;
                var sharedKey = req.AzureSharedKey ?? null;

                // Forward the payload to m_service
                var response = await m_service.ApiQuery(
                    req.Query,
                    User,
                    req.WaitingTimes,
                    includeOffline,
                    sharedKey
                );

                return Ok(response);
            }
            catch (ArgumentException argEx)
            {
                // Argument and invalid-operation failures become 400 responses carrying a
                // sanitized message. Any other exception becomes a 500 with a fixed generic text.
                return BadRequest(Dratavo.DorriRo.Framework.SelfHost.ErrorSanitizer.Sanitize(argEx));
            }
            catch (InvalidOperationException opEx)
            {
                return BadRequest(Dratavo.DorriRo.Framework.SelfHost.ErrorSanitizer.Sanitize(opEx));
            }
            catch (Exception)
            {
                return StatusCode(500, "Internal server error.");
            }
        }


    }
}
