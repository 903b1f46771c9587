using Application.Abstractions;
using Domain.ValueObjects;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Dratavo.XTSocket;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;
using System.Runtime.CompilerServices;

namespace Infrastructure.Linux.Api;

/// <summary>
/// Service class for location
/// </summary>
public sealed class LinuxLocationApi(IXtSocket socket, ILogger<LinuxLocationApi> logger) : IExternalApi<LocationInfo>
{
    /// <summary>
    /// Retrieves the current location and asynchronously streams it to the requested buffer
    /// </summary>
    /// <returns>>Location Info</returns>
    public async IAsyncEnumerable<LocationInfo> Fetch()
    {
        /* Agent advertising program service into network, so broadcast. 
        * This is useless if user already knew the programId
        */
        var discoverCancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(1));
        // Discovery is capped at one second by its token; when no agent answers for linux location
        // data, the stream ends empty.
        var agentDiscover = await socket.DiscoverAsync(TargetOs: "linux", DataType: "location", CancellationToken: discoverCancellationTokenSource.Token);
        if (agentDiscover.Count == 0)
            yield break;

        // Only the first discovered agent is used; any others in the list are ignored.
        var programId = agentDiscover[0].ProgramId;

        /*
        * Connect to agent
        */
        var connectCancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(1));
        Ipc? agent = null;
        try
        {
            agent = await socket.ConnectAsync(programId, CancellationToken: connectCancellationTokenSource.Token);
        }
        catch (Exception e)
        {
            // A failed connect is logged rather than thrown, so callers just see an empty stream.
            logger.LogError("Failed to connect to {ProgramId}: {Error}", programId, e.Message);
        }

        if (agent == null)
            yield break;

        /*
        * Request data from agent
        */
        Dictionary<string, XTSResponse>? response = null;
        try
        {
            response = await agent.RequestDataAsync([new Request("location")]);
        }
        catch (Exception e)
        {
            logger.LogError("Failed to request location data: {Error}", e.Message);
        }

        // Immediately disconnect from agent after response is received
        response ??= [];
        // The agent is disconnected before parsing, so a bad payload below never leaves the
        // connection open.
        agent.Disconnect();

        /*
        * Parse Response
        */
        if (!response.TryGetValue("location", out var responseValue))
            yield break;

        LocationInfo? result = null;
        // The response value is formatted as a string before parsing, so non-string values go
        // through their string form.
        if (Coordinate.TryParse($"{responseValue.GetValue()}", out var locationInfo))
        {
            // Speed and accuracy are always zero because the agent's location reply carries only a
            // coordinate.
            result = new LocationInfo()
            {
                Coordinate = locationInfo,
                SpeedMetersPerSecond = 0,
                Accuracy = 0,
                Provider = "XT Socket"
            };
        }

        if (result == null)
        {
            // A coordinate that fails to parse is logged and nothing is yielded, so the stream
            // holds at most one item.
            logger.LogError("Failed to parse Coordinates: {Coords}", responseValue.GetValue() as string);
        }
        else
        {
            yield return result;
        }
    }
}
