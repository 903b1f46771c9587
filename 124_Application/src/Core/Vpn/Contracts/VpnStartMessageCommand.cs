using System.Text.Json.Serialization;
using MediatR;

namespace Application.Core.Vpn.Contracts;

/// <summary>
/// A command that would enable vpn and use the version provided by host.
/// Because the command does not wait for service enable and is very quick it does not return anything
/// </summary>
public record VpnStartMessageCommand : IRequest
{
    /// <summary>
    /// Private init keeps the wire value fixed at "start" so the service always sees this command
    /// name.
    /// </summary>
    [JsonPropertyName("Command")] 
    public string Command { get; private init; } = "start";
    
    /// <summary>
    /// Necessary for server to know whether the type of account this is
    /// </summary>
    [JsonPropertyName("DeviceIDs")] 
    public required List<string> DeviceIds { get; set; }
    
    /// <summary>
    /// Number of ticks server should rotate a version in hours
    /// </summary>
    [JsonPropertyName("RetentionPeriod")] 
    public int Period { get; set; } = 24;
}

/// <summary>
/// Returns as soon as the write finishes; it does not wait for a service reply.
/// </summary>
internal class SendVpnStartMessageCommandHandler(IVpnConnection pipe) : IRequestHandler<VpnStartMessageCommand>
{
    public async Task Handle(VpnStartMessageCommand request, CancellationToken cancellationToken)
    {
        await pipe.Write(request, cancellationToken);
    }
}
