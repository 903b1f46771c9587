using MediatR;
using Microsoft.Extensions.Options;
using System.Text.Json;
using Application.Abstractions;
using Application.Core.Options.ServerConfigs;
using Domain.Enums;

namespace Application.Core.XacBus;

/// <summary>
/// Command to send Mellerex queue configuration to XAC via named pipe.
/// </summary>
public record SendSupportQueueCommand: IRequest;

/// <summary>
/// Handler for <see cref="SendSupportQueueCommand"/> that retrieves MellerexQueueConfig
/// from IOptionsMonitor and sends it via named pipe to XAC.
/// </summary>
internal class SendSupportQueueCommandHandler(IXacConnection pipe, IOptionsMonitor<MellerexQueueConfig> mellerexQueueConfig) : IRequestHandler<SendSupportQueueCommand>
{
    public async Task Handle(SendSupportQueueCommand request, CancellationToken cancellationToken)
    {
        // Only the inner array is sent, not the wrapping options object. The payload is therefore
        // a JSON array.
        MellerexQueueConfigData[] config = mellerexQueueConfig.CurrentValue.MellerexQueueConfigData;
        
        // With default options, a null array is sent as the JSON literal null.
        MellerexMessage mellerexConfigMessage = new()
        {
            Type = MellerexMessageType.SupportQueueConfig,
            Payload = JsonSerializer.Serialize(config)
        };
        
        await pipe.Write(mellerexConfigMessage, cancellationToken);
    }
}
