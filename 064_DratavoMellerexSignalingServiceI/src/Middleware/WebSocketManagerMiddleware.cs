/*
 * Serves one WebSocket per request: Invoke accepts it, wraps it, and loops in the wrapper's
 * ReceiveAsync until the socket closes, routing each complete message by type to the message
 * handler. Text messages carry a lazily built setup request, and the first successful result
 * becomes the connection that later messages use. The user for that setup comes from the request's
 * claims through the participant service.
 */
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Dratavo.Mellerex.Share.Model;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using System.ComponentModel;
using Dratavo.Mellerex.Share.Extensions;
using Dratavo.Mellerex.ParticipantService.Interfaces;
using Dratavo.Mellerex.Share.Model.Users;
using Dratavo.Mellerex.SignalingService.Implementation.Model.Wrappers;
using System.Security.Claims;
using Dratavo.Mellerex.SignalingService.Implementation.Tracing;
using Dratavo.Mellerex.Share.Const;

namespace Dratavo.Mellerex.SignalingService.Implementation.Middleware;

public class WebSocketManagerMiddleware
{
    private readonly RequestDelegate _next;
    
    private readonly ISocketMessageHandler _messageHandler;
    
    private readonly IParticipantService _participantService;
    private const string AdminAccessClaim = "SystemAdmin";
    private const string FirstName = "FirstName";
    private const string LastName = "LastName";

    public WebSocketManagerMiddleware(RequestDelegate next, ISocketMessageHandler messageHandler, IParticipantService participantService)
    {
        this._next = next;
        this._messageHandler = messageHandler;
        this._participantService = participantService;
    }

    public async Task Invoke(HttpContext context)
    {
        // The wrapper is disposed when Invoke returns, which cancels its token and disposes the
        // socket.
        var webSocket = await context.WebSockets.AcceptWebSocketAsync();
        using var socketWrapper = new WebSocketServerWrapper(webSocket);
        // Set only while a text message is handled; binary and close messages read whatever value
        // it holds at that moment.
        ISignalingConnection? connection = null;

        await socketWrapper.ReceiveAsync(async (result, buffer, bufferSize) =>
        {
            switch (result.MessageType)
            {
                case WebSocketMessageType.Binary:
                {
                    // The wrapper reuses and resets its buffer after this callback returns, and
                    // the handler runs in the background, so the bytes are copied first.
                    var message = new byte[bufferSize];
                    Array.Copy(buffer, 0, message, 0, bufferSize);
                    _ = Task.Run(async () =>
                    {
                        await this._messageHandler.OnReceive(connection!, message, 0, bufferSize);
                    });
                    break;
                }
                case WebSocketMessageType.Text:
                    // Only the first bufferSize bytes are message data; the array may be longer.
                    var stringMessage = Encoding.UTF8.GetString(buffer, 0, bufferSize);
                    // The factory runs only if the handler calls it; it resolves the user and
                    // passes the socket wrapper only when asked to.
                    var handlingResult = await this._messageHandler.OnReceive(connection!, stringMessage,
                        async requiresSocketWrapper=> new SetupRequest
                        {
                            User = await GetUserEntityAsync(context.User), SocketWrapper = requiresSocketWrapper ? socketWrapper : null
                        });
                    
                    var errorResult = handlingResult.ErrorResult;
                    // Keeps the first connection; later successful results do not replace it.
                    connection ??= handlingResult.SuccessResult;
                    
                    if (handlingResult.IsError && errorResult != null)
                    {
                        await socketWrapper.SendAsync(errorResult);
                    }
                    break;
                case WebSocketMessageType.Close:
                    SignalingEvents.WebSocketConnectionClosedReceived();
                    await this._messageHandler.OnDisconnected(connection!, true);
                    break;
                default:
                    throw new InvalidEnumArgumentException(nameof(result.MessageType), (int)result.MessageType, typeof(WebSocketMessageType));
            }
        });
    }

    private async Task<CommonUserEntity> GetUserEntityAsync(ClaimsPrincipal user)
    {
        var externalId = user.Identity.GetUserInfoPublicId();
        var displayName = GetDisplayName(user);
        var userEntity = await this._participantService.GetOrCreateParticipantIdByExternalId(externalId.ToString(), displayName);
     
        // Null from the participant service aborts setup with an exception rather than returning a
        // partial user.
        if (userEntity is null)
        {
            throw new InvalidOperationException("Failed to get or create participant by external id");
        }

        // The flag is set each time the entity is resolved, so it follows the claim value at that
        // moment.
        userEntity.SetSystemAdmin(user.HasClaim(AdminAccessClaim, "true"));

        return userEntity;
    }

    private string GetDisplayName(ClaimsPrincipal user)
    {
        var firstName = user.Identity.GetClaimValue(FirstName) ?? string.Empty;
        var lastName = user.Identity.GetClaimValue(LastName) ?? string.Empty;
        var displayName = firstName + " " + lastName;
        // Missing names still give " ", which is whitespace and triggers the fallback; with only
        // FirstName "Ana" the result is "Ana " and there is no fallback.
        if (string.IsNullOrWhiteSpace(displayName))
        {
            displayName = user.Identity.GetClaimValue(ClaimTypes.Name, true);
        }
        return displayName;
    }

    private bool IsAuthenticated(ClaimsPrincipal? user)
    {
        return user?.Identity?.IsAuthenticated ?? false;
    }
}
