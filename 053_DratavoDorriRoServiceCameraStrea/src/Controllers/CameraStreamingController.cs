/*
 * Exposes an authorized camera-stream endpoint that upgrades the request to a WebSocket using the
 * camera-streaming-v1 subprotocol. It hands the socket to a connection whose protocol handler is
 * the camera service. Plain HTTP requests get 400.
 */
using System.Net.WebSockets;
using log4net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dratavo.Comm;
using Dratavo.DorriRo.Framework.RestApi.Controllers;

namespace Dratavo.DorriRo.Service.CameraStreaming.Controllers;

[Authorize]
[Route("")]
public class CameraStreamingController : BasicController
{
    private readonly ICameraService _cameraService;
        
    private static readonly ILog Logger = LogManager.GetLogger(typeof(CameraStreamingController));

    public CameraStreamingController(ICameraService cameraService)
    {
        _cameraService = cameraService;
    }

    [Route("camera-stream")]
    public async Task Get()
    {
        if (Context.WebSockets.IsWebSocketRequest)
        {
            using WebSocket webSocket = await Context.WebSockets.AcceptWebSocketAsync("camera-streaming-v1");
            var configuration = new ConnectionConfiguration
            {
                Protocol = _cameraService
            };
            // Process is awaited, so the socket and connection stay open for the whole session and
            // are disposed only after it ends.
            using var connection = new WebSocketConnection(configuration);
            try
            {
                Logger.Info("Camera stream WebSocket accepted");
                await connection.Process(webSocket);
            }
            finally
            {
                // Logged in finally so the close is recorded even when processing throws.
                Logger.Info("Camera Stream WebSocket closed");
            }
        }
        else
        {
            Context.Response.StatusCode = StatusCodes.Status400BadRequest;
        }
    }
}
