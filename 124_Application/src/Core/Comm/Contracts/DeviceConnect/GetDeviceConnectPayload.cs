/*
 * Builds the outgoing device connect message from the MobiControl config, the system details and
 * the cached device info. The device id comes from the config. The JSON payload bundles the build,
 * token, device info, time zone offset and start time.
 */
using System.Text.Json;
using Application.Abstractions;
using Application.Core.Comm.Aggregates;
using Application.Core.MobiControl;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Application.Core.Comm.Contracts.DeviceConnect;

public record GetDeviceConnectPayload : IRequest<DeviceConnectMessage>
{
    private sealed class Handler(
        ILogger<GetDeviceConnectPayload.Handler> logger,
        ISender sender,
        IKeyValueStore keyValueStore,
        ISystemDetailsApi systemDetails) : IRequestHandler<GetDeviceConnectPayload, DeviceConnectMessage>
    {
        public async Task<DeviceConnectMessage> Handle(GetDeviceConnectPayload request, CancellationToken token)
        {
            var pdb = await sender.Send(new GetMobiControlConfigQuery(), token);
            var deviceInfo = await systemDetails.GetSystemDetails();
            var devInfoCache = await keyValueStore.Get("dev_info_inserted", token);
            // True when the cache is empty or whitespace, or when the cached details differ from
            // the current ones. For example, an empty cache gives true, and details matching the
            // cache give false.
            var hasDevInfo = string.IsNullOrWhiteSpace(devInfoCache) || deviceInfo.ToString() != devInfoCache;

            return new DeviceConnectMessage
            {
                DeviceId = pdb.DeviceId,
                JsonString = JsonSerializer.Serialize(new DeviceConnectPayload
                {
                    Build = systemDetails.DorriRoBuild(),
                    Token = pdb.Token,
                    DeviceInfoData = deviceInfo,
                    HasDevInfo = hasDevInfo,
                    Offset = (int)DateTimeOffset.Now.Offset.TotalMinutes,
                    OsId = 2,
                    TimeStart = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                })
            };
        }
    }
}
