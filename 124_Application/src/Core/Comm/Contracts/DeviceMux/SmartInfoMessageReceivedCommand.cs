/*
 * Handles a received SmartInfo message by logging one line at error level and completing, without
 * reading the message contents.
 */
using MediatR;
using Microsoft.Extensions.Logging;

namespace Application.Core.Comm.Contracts.DeviceMux;

public record SmartInfoMessageReceivedCommand(SmartInfoMessage Message) : IRequest;

internal sealed class SmartInfoMessageReceivedCommandHandler(
    ILogger<SmartInfoMessageReceivedCommandHandler> logger) : IRequestHandler<SmartInfoMessageReceivedCommand>
{
    public Task Handle(SmartInfoMessageReceivedCommand request, CancellationToken cancellationToken)
    {
        logger.LogError("Received SmartInfo message");
        return Task.CompletedTask;
    }
}
