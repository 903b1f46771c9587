using MediatR;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace Application.Core.Comm.Contracts.DeviceMux;

public record SetDeviceRebalanceCommand(
    DeviceMuxPayload Payload) : IRequest;

internal class SetDeviceRebalanceCommandHandler(
    ILogger<SetDeviceRebalanceCommandHandler> logger,
    ICommManagerService comm) : IRequestHandler<SetDeviceRebalanceCommand>
{
    public async Task Handle(SetDeviceRebalanceCommand request,
        CancellationToken cancellationToken)
    {
        // Handle returns to its caller first, before the JSON is parsed and the servers are
        // registered.
        await Task.Yield();

        Dictionary<string, string[]> maps;
        try
        {
            // Expected shape is a map from priority name to an array of server addresses. A JSON
            // null gives an empty map.
            maps = JsonSerializer.Deserialize<Dictionary<string, string[]>>
                       (request.Payload.Value) ?? [];
        }
        catch (Exception ex)
        {
            // Bad JSON is logged and the whole rebalance is dropped; nothing gets registered.
            logger.LogError("Failed to read server maps: {Error}", ex.Message);
            return;
        }

        foreach (var (pri, ips) in maps)
        {
            foreach (var ip in ips)
            {
                // Lower numbers mean higher priority. Any name other than high, med or low falls
                // to 3.
                comm.RegisterPriorityServer(ip, (pri ?? "") switch
                {
                    "high" => 0,
                    "med" => 1,
                    "low" => 2,
                    _ => 3
                });
            }
        }
    }
}
