/*
 * Reads cellular signal metrics over a local IPC socket and returns them as at most one
 * CellularInfo. Fetch wraps SafeFetch, so any exception is logged and the sequence ends empty.
 * SafeFetch discovers sockets, connects to the first socket's program, requests five values,
 * disconnects, and then maps the values. Discovery and connection each get their own one-second
 * timeout.
 */
using System.Runtime.CompilerServices;
using Application.Abstractions;
using Domain.ValueObjects;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Dratavo.XTSocket;
using Dratavo.XTSocket.Ipc.Models;
using Socket = Dratavo.XTSocket.Ipc.Models.Socket;

namespace Infrastructure.Linux.Api;

public sealed class LinuxCellularApi(ILogger<LinuxCellularApi> logger, IXtSocket socket)
  : IExternalApi<CellularInfo>
{
  private readonly IXtSocket _socket = socket;
  private readonly ILogger<LinuxCellularApi> _logger = logger;

  public async IAsyncEnumerable<CellularInfo> Fetch()
  {
    // This is declared outside the try because C# does not allow yield return inside a try block
    // that has a catch clause.
    CellularInfo? retVal;

    try
    {
      retVal = await SafeFetch();
    }
    catch (Exception ex)
    {
      _logger.LogError("Fetching cellular failed: {Error}", ex.Message);

      yield break;
    }

    // SafeFetch returns null when no socket is found, the connect fails, or the connection is
    // null; the caller then gets an empty sequence.
    if (retVal == null)
    {
      yield break;
    }

    yield return retVal;
  }

  private async Task<CellularInfo?> SafeFetch()
  {
    var cts = new CancellationTokenSource(TimeSpan.FromSeconds(1));
    var networks = await _socket.DiscoverAsync("linux", "cellular", cts.Token);

    if (networks.Count == 0)
    {
      _logger.LogError("No cellular sockets found in the device");
      return null;
    }

    // Only the first discovered socket is used.
    var programId = networks[0].ProgramId;
    var connectedCts = new CancellationTokenSource(TimeSpan.FromSeconds(1));
    Dratavo.XTSocket.Ipc.Interfaces.Ipc? ipc;
    try
    {
      ipc = await _socket.ConnectAsync(programId, cancellationToken: connectedCts.Token);
    }
    catch (Exception ex)
    {
      _logger.LogError("Failed to connect to {ProgramId}: {Error}", programId, ex.Message);
      return null;
    }

    if (ipc == null)
    {
      return null;
    }

    Dictionary<string, XTSResponse>? data;
    try
    {
      data = await ipc.RequestDataAsync([
        new Request("RSRP"),
        new Request("RSRQ"),
        new Request("SINR"),
        new Request("CELL_NET_TYPE"),
        new Request("CELLULAR_SIGNAL")
      ]);
    }
    finally
    {
      // This runs even when the request throws; that exception still reaches Fetch, which logs it.
      ipc.Disconnect();
    }
    data ??= new Dictionary<string, XTSResponse>();

    // A missing key maps to -1 for numeric metrics and to null for the network type. An (int)
    // unboxing cast throws if the value is not a boxed int, and Fetch catches that.
    return new CellularInfo
      {
        SignalStrength = data.TryGetValue("CELLULAR_SIGNAL", out var signal) ? (int)signal.GetValue() : -1,
        Carrier = "",
        PublicIp = "",
        InternalIp = "",
        Mac = "",
        DataNetworkType = "",
        VoiceNetworkType = 0,
        OverrideNetworkType = 0,
        IsRoaming = false,
        RSRP = data.TryGetValue("RSRP", out var rsrp) ? (int)rsrp.GetValue() : -1,
        RSRQ = data.TryGetValue("RSRQ", out var rsrq) ? (int)rsrq.GetValue() : -1,
        SINR = data.TryGetValue("SINR", out var sinr) ? (int)sinr.GetValue() : -1,
        CellId = null,
        NetType = data.TryGetValue("CELL_NET_TYPE", out var netType) ? netType
          .GetValue()?.ToString() : null,
        Band = null
      };
  }
}
