using System.Text.Json.Serialization;
using MediatR;

namespace Application.Core.Vpn.Contracts;

/// <summary>
/// A command that requests to stop vpn service.
/// It does not await completion to return a response since
/// it is very quick and we don't care to know the response anyway
/// </summary>
public record VpnStopMessageCommand : IRequest
{
    /// <summary>
    /// Fixed at "stop"; the command carries no other fields, so the payload is just this name.
    /// </summary>
    [JsonPropertyName("Command")] 
    public string Command { get; private init; } = "stop";
}

/// <summary>
/// Sends without waiting for a reply; nothing is written when no connection is open.
/// </summary>
internal class SendVpnStopCommandHandler(IVpnConnection pipe) : IRequestHandler<VpnStopMessageCommand>
{
    public async Task Handle(VpnStopMessageCommand request, CancellationToken cancellationToken)
    {
        await pipe.Write(request, cancellationToken);
    }
}
