/*
 * Keeps one IPC connection to a named peer through the XTSocket library, sends JSON-serialized
 * payloads over it, and hands incoming messages to a router. StartAsync connects and registers
 * this instance as the listener, and Write sends only while that connection exists. OnDisconnected
 * and StopAsync clear the shared ipc field, so a later StartAsync connects again.
 */
using Application.Abstractions;
using Microsoft.Extensions.Logging;
using Dratavo.XTSocket;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;
using System.Text.Json;

namespace Application.Core.Vpn;

public sealed class VpnServiceController : IVpnConnection, XTSockListener
{
    private readonly VpnMessageRouter _router;
    private readonly ILogger<VpnServiceController> _logger;
    
    private readonly IXtSocket _xtsocket;
    private Ipc? ipc;
    
    public VpnServiceController(IXtSocket xtsocket, VpnMessageRouter router, ILogger<VpnServiceController> logger)
    {
        _xtsocket = xtsocket;
        _router = router;
        _logger = logger;
    }

    public async Task<Ipc?> StartAsync(CancellationToken token)
    {
        // Repeated calls reuse the live connection instead of opening a second one.
        if (ipc is not null) return ipc;

        try
        {
            // Cancellation and signature mismatch are logged and swallowed, which leaves ipc null
            // so the method returns null; any other exception propagates to the caller.
            ipc = await _xtsocket.ConnectAsync("SOTIVPNStats", token: token);
        }
        catch (OperationCanceledException)
        {
            _logger.LogWarning($"The cancellation of the XTSock connection occurred during disposal");
        }
        catch (Dratavo.XTSocket.Error.Authentication.SignatureMismatchException)
        {
            _logger.LogError("Detected SOTIVPNStats that is not DRATAVO product.");
        }

        if (ipc is not null)
        {
            try
            {
                // If registration is cancelled, the connection is dropped and null is returned, so
                // no connection is kept without a listener.
                await ipc.RegisterXtsListenerAsync(this, [], token);
            }
            catch (OperationCanceledException)
            {
                _logger.LogError("Cancelling VPN XTS listener");
                ipc?.Disconnect();
                ipc = null;
            }
        }
        
        return ipc;
    }

    public async Task Write<T>(T payload, CancellationToken token)
    {
        // Reads the field once so that a concurrent disconnect setting ipc to null cannot break
        // the send; without a connection the payload is dropped silently.
        var current = ipc;
        if (current is null) return;
        var msg = JsonSerializer.Serialize(payload);

        try
        {
            await current.SendMessageAsync(msg, token);   
        }
        catch (OperationCanceledException)
        {
            _logger.LogWarning("Coudn't send message to VPN socket likely because the connection was terminated mid-way");
        }
    }

    public void OnEvent(string from, XTSResponse data)
    {
    }

    public void OnMessage(string from, XTSResponse message)
    {
        _router.Route(message);
    }

    public void OnDisconnected(string packageName)
    {
        // Clearing the field turns Write into a no-op and allows the next StartAsync to reconnect.
        ipc = null;
    }

    public Task StopAsync(CancellationToken token)
    {
        ipc?.Disconnect();
        ipc = null;
        return Task.CompletedTask;
    }
}
