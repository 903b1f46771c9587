/*
 * Handles the server's reply to a device connect. The JSON payload is parsed into an AuthReply,
 * and the agent status and authentication flag are stored on the comm manager. On success a config
 * sync message is built and sent through the mux. Whatever the outcome, the UI is pinged and the
 * comm status is sent afterwards. A payload that fails to parse, or parses to null, ends the
 * handler before any state changes.
 */
using System.Text.Json;
using Application.Abstractions;
using Application.Core.Comm.Contracts.DeviceMux;
using Application.Core.XacBus;
using Application.Core.PridaraBus;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Application.Core.Comm.Contracts.DeviceConnect;

public record DeviceConnectMessageReceivedCommand(string Payload) : IRequest
{
    private sealed class Handler(
        ILogger<DeviceConnectMessageReceivedCommand.Handler> logger,
        ISender sender,
        ICommManagerService comm,
        IKeyValueStore keyValueStore,
        ISystemDetailsApi systemDetails)
        : IRequestHandler<DeviceConnectMessageReceivedCommand>
    {
        public async Task Handle(DeviceConnectMessageReceivedCommand request, CancellationToken token)
        {
            AuthReply? reply;
            try
            {
                reply = JsonSerializer.Deserialize<AuthReply>(request.Payload);
            }
            catch (Exception)
            {
                return;
            }

            if (reply is null)
                return;

            logger.LogInformation("DeviceConnectPayload: {Payload}", reply);
            // Caches the current system details string under the key that GetDeviceConnectPayload
            // compares against, so the next connect can tell whether the device info has changed.
            if (reply.DevInfoInserted)
            {
                var deviceInfo = await systemDetails.GetSystemDetails();
                await keyValueStore.Set("dev_info_inserted", deviceInfo.ToString() ?? "", token);
            }

            comm.AgentStatus = reply.Status;
            if (reply.Error == ErrorKind.OK)
            {
                logger.LogInformation("Agent authentication successful");
                comm.IsAuthenticated = true;
                var message = await sender.Send(new GetConfigSyncMessagePayload(), token);
                await comm.SendMuxMessage(message);
            }
            else
            {
                logger.LogError("Authentication failed!");
                comm.IsAuthenticated = false;
            }

            await sender.Send(new PingPridaraUiCommand(), token);
            await sender.Send(new SendCommStatusCommand(), token);
        }
    }
}
