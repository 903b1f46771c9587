using Application.Core.MobiControl;
using Application.Core.XacBus;
using Application.Abstractions;
using Domain.Entities;
using MediatR;
using System.Text.Json;

namespace Application.Core.Comm.Contracts.DeviceMux;

/// <summary>
/// Builds the CONFIG_SYNC message that reports this device and every config ID stored in the
/// repository.
/// </summary>
public record GetConfigSyncMessagePayload : IRequest<DeviceMuxMessage>
{
    public sealed class Handler(ISender sender, IGenericRepository<ConfigEntity> repository)
        : IRequestHandler<GetConfigSyncMessagePayload, DeviceMuxMessage>
    {
        public async Task<DeviceMuxMessage> Handle(GetConfigSyncMessagePayload request,
            CancellationToken token)
        {
            var mcConfig =
                await sender.Send(new GetMobiControlConfigQuery(), token);

            // Every stored config, read before the message is built; an empty repository sends an
            // empty list.
            var configIds = (await repository.GetAll(token))
                .Select(x => x.ConfigId.ToString()).ToList();

            return new DeviceMuxMessage
            {
                MessageType = DeviceMuxMessageKind.CONFIG_SYNC_MSG,
                Payload = new DeviceMuxPayload(JsonSerializer.Serialize
                    (new ConfigSyncMessagePayload
                    {
                        DeviceId = mcConfig.DeviceId,
                        ConfigIds = configIds,
                        BId = [],
                        ConfigDiffs = [],
                        IsNotify = false
                    }))
            };
        }
    }
}
