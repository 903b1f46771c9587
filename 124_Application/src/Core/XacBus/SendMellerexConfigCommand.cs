using MediatR;
using Microsoft.Extensions.Options;
using System.Text.Json;
using Application.Abstractions;
using Application.Core.Options.ServerConfigs;
using Domain.Enums;

namespace Application.Core.XacBus;

/// <summary>
/// Command to send Mellerex configuration to XAC via named pipe.
/// </summary>
public record SendMellerexConfigCommand: IRequest;

/// <summary>
/// Handler for <see cref="SendMellerexConfigCommand"/> that retrieves MellerexConfig
/// from IOptionsMonitor and sends it via named pipe to XAC.
/// </summary>
internal class SendMellerexConfigCommandHandler(IXacConnection pipe,
                                             ISender sender,
                                             IOptionsMonitor<MellerexConfig> mellerexConfig)
    : IRequestHandler<SendMellerexConfigCommand>
{
    public async Task Handle(SendMellerexConfigCommand request, CancellationToken cancellationToken)
    {
        // CurrentValue is read per send, so a reloaded config is picked up the next time this
        // runs.
        MellerexConfig config = mellerexConfig.CurrentValue;
        
        // Uses default serializer options, so property names keep their C# casing. The companion
        // must parse that shape.
        MellerexMessage mellerexConfigMessage = new()
        {
            Type = MellerexMessageType.MellerexConfig,
            Payload = JsonSerializer.Serialize(config)
        };
        
        await pipe.Write(mellerexConfigMessage, cancellationToken);
    }
}
