/*
 * Runs as ASP.NET Core middleware: requests that are not WebSocket requests are logged and passed
 * to the next delegate, and WebSocket requests are accepted, wrapped and read in a loop until the
 * socket closes. Each complete message goes to the injected message handler. Text messages carry a
 * factory that builds a setup request from the caller's claims, and the first successful text
 * result becomes the connection that later binary and close messages refer to. Binary payloads are
 * copied and handled on the thread pool without awaiting. Close messages trigger disconnect
 * handling. The participant service turns the claims principal into a common user entity with its
 * system-admin flag set.
 */
using System;
using System.ComponentModel;
using System.Net.WebSockets;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Dratavo.DorriRo.LiveSupport.Share.Extensions;
using Dratavo.DorriRo.LiveSupport.Share.Model;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Model.Wrappers;
using Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Tracing;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Middleware
{
    public class WebSocketManagerMiddleware
    {
        private const string SystemAdmin = "SystemAdmin";
        private const string FirstName = "FirstName";
        private const string LastName = "LastName";

        private readonly RequestDelegate _next;
        private readonly ISocketMessageHandler _messageHandler;
        private readonly IParticipantService _participantService;

        public WebSocketManagerMiddleware(
            RequestDelegate next,
            ISocketMessageHandler messageHandler,
            IParticipantService participantService)
        {
            _next = next;
            _messageHandler = messageHandler;
            _participantService = participantService;
        }

        public async Task Invoke(HttpContext context)
        {
            // For ordinary HTTP requests, only the path and user name are logged, and nothing
            // below runs.
            if (context.WebSockets.IsWebSocketRequest == false)
            {
                SignalingEvents.WebSocketRequestedWith(context.Request.Path, context.User.Identity?.Name);
                await _next(context);
                return;
            }

            WebSocket webSocket = await context.WebSockets.AcceptWebSocketAsync();
            var socketWrapper = new WebSocketServerWrapper(webSocket);
            SignalingEvents.NewWebSocketOpened();

            // This is shared by the local functions below. It stays null until a text message
            // produces a successful handler result.
            ISignalingConnection? connection = null;

            // Local function
            async Task<SetupRequest> SetupRequestFactory(bool requiresSocketWrapper)
            {
                // The user entity is resolved again on every factory call, so each call goes to
                // the participant service.
                var user = await GetCommonUserEntity(context.User);

                return new SetupRequest
                {
                    User = user,
                    SocketWrapper = requiresSocketWrapper ? socketWrapper : null,
                };
            }

            // Local function
            async Task ReceiveAction(ValueWebSocketReceiveResult result, byte[] buffer, int bufferSize)
            {
                switch (result.MessageType)
                {
                    case WebSocketMessageType.Binary:
                        // A copy is needed because the wrapper clears its stream once this
                        // callback returns and reuses the buffer for the next message. The
                        // un-awaited task below would otherwise read overwritten bytes.
                        var message = new byte[bufferSize];
                        Array.Copy(buffer, 0, message, 0, bufferSize);
                        // The task is not awaited, so the receive loop moves on to the next
                        // message straight away.
                        _ = Task.Run(async () => await _messageHandler.OnReceive(connection!, message, 0, bufferSize));

                        break;
                    case WebSocketMessageType.Text:
                        // bufferSize is the total received length, so only that prefix of the
                        // stream's buffer is decoded; the rest of the array may hold unused
                        // capacity.
                        var text = System.Text.Encoding.UTF8.GetString(buffer, 0, bufferSize);

                        var receiveResult = await _messageHandler.OnReceive(connection!, text, SetupRequestFactory);
                        // Because of ??=, the first successful result is kept, and later results
                        // never replace it.
                        connection ??= receiveResult.SuccessResult;

                        // Errors go back to the same client as a text frame.
                        if (receiveResult.IsError && receiveResult.ErrorResult != null)
                        {
                            await socketWrapper.SendAsync(receiveResult.ErrorResult);
                        }

                        break;
                    case WebSocketMessageType.Close:
                        SignalingEvents.WebSocketConnectionClosedReceived();

                        // Handle connection end here
                        await _messageHandler.OnDisconnected(connection!, true);
                        break;
                    default:
                        // WebSocketMessageType has only Text, Binary and Close, so this case is
                        // reached only with an out-of-range value.
                        throw new InvalidEnumArgumentException(
                            nameof(result.MessageType),
                            (int)result.MessageType,
                            typeof(WebSocketMessageType));
                }
            }

            // The request pipeline stays inside this call until the socket leaves the Open state
            // or the wrapper is disposed.
            await socketWrapper.ReceiveAsync(ReceiveAction);
        }

        private async Task<CommonUserEntity> GetCommonUserEntity(ClaimsPrincipal user)
        {
            var publicUserId = user.Identity.GetUserInfoPublicId();
            var name = GetFirstLastName(user);
            // The string form of the identity's public id is used as the external id, and the
            // participant is requested with type Agent.
            var commonUserEntity = await _participantService
                .GetOrCreateParticipantIdByExternalId(publicUserId.ToString(), name, ParticipantType.Agent);
            if (commonUserEntity == null)
            {
                // The exception propagates out of the setup factory into the message handler's
                // text handling.
                throw new InvalidOperationException("Failed to get or create participant by external id");
            }
            
            // Set SystemAdmin flag
            var isSystemAdmin = user.HasClaim(SystemAdmin, "true");
            commonUserEntity.SetSystemAdmin(isSystemAdmin);
            return commonUserEntity;
        }

        private string GetFirstLastName(ClaimsPrincipal user)
        {
            var firstName = user.Identity.GetClaimValue(FirstName, false) ?? string.Empty;
            var lastName = user.Identity.GetClaimValue(LastName, false) ?? string.Empty;
            // Both claims missing gives " ", which counts as whitespace and triggers the fallback.
            // First name "A" alone gives "A " with a trailing space, which is kept.
            var name = firstName + " " + lastName;

            if (string.IsNullOrWhiteSpace(name))
            {
                // The standard name claim is read here, passing true where the first and last name
                // reads pass false.
                name = user.Identity.GetClaimValue("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", true);
            }

            return name;
        }

        private bool IsAuthorized(ClaimsPrincipal? user)
        {
            return user?.Identity?.IsAuthenticated ?? false;
        }
    }
}
