/*
 * Reads smart battery data over an XT Socket IPC connection and streams it as SmartBatteryInfo
 * records. On each Fetch call, the program id is discovered once and cached, and the connection is
 * reused or reopened. Only when a new connection opens is a smart-info message built from a
 * synchronous info request and handed to the comm manager. The connection then asks for the
 * manufacturer name, then the battery list, and yields one record per battery. _programId and _ipc
 * are the state kept between calls.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using Application.Abstractions;
using Application.Core.Comm;
using Application.Core.Comm.Contracts.DeviceMux;
using Application.Core.MobiControl;
using Domain.ValueObjects;
using Infrastructure.Windows.Helpers;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Dratavo.XTSocket;
using Dratavo.XTSocket.Common.Error;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;

namespace Infrastructure.Windows.Api;

public sealed class WindowsSmartBatteryApi(
    ILogger<WindowsSmartBatteryApi> logger,
    IXtSocket xts,
    ICommManagerService commManager,
    ISender sender) : IExternalApi<SmartBatteryInfo>
{
    /// <summary>
    /// An empty value means discovery has not yet succeeded, so the next Fetch tries discovery
    /// again.
    /// </summary>
    private string _programId = string.Empty;
    /// <summary>
    /// Kept across Fetch calls so an open connection is reused instead of reconnecting each time.
    /// </summary>
    private Ipc _ipc;

    private const string BatteriesInfo = "btyInfo";
    private const string Manufacturer = "mfg";
    private const string SocketInfo = "sockInfo";
    
    public async IAsyncEnumerable<SmartBatteryInfo> Fetch()
    {
        if (string.IsNullOrEmpty(_programId))
        {
            _programId = await DiscoverProgramId();
        }

        if (string.IsNullOrEmpty(_programId))
        {
           yield break;
        }

        // Covers both "never connected" and "connection dropped".
        if (_ipc is not { } ipc || !ipc.IsConnected())
        {
            _ipc = await ConnectSocket(_programId);
              
            // Send smart info
            if (_ipc is not null)
            {
                // The smart-info message is sent only right after a fresh connection, not on every
                // fetch.
                var smartInfoMsg = await GetSmartInfoMsg();
                await commManager.SendSmartInfoMsg(smartInfoMsg);
            }
        }
        
        if (_ipc is null)
        {
            logger.LogError("Failed to establish XT Socket connection");
            yield break;
        }

        var manufacturerName = "";

        // If the manufacturer request fails or lacks the key, every record gets an empty
        // Manufacturer string.
        var manufacturerResponse = await _ipc.RequestDataAsync([ new Request(Manufacturer) ]);
        if (manufacturerResponse?.TryGetValue(Manufacturer, out var resp) ?? false)
        {
            manufacturerName = (string)(resp.GetValue() ?? "");
        }
      
        var batteryInfoList = await _ipc.RequestDataAsync([ new Request(BatteriesInfo) ]);
        // A null reply becomes an empty dictionary, so the loop runs zero times and the
        // enumeration ends without items.
        var batteryResults = (batteryInfoList ?? new Dictionary<string, XTSResponse>()).Values.ToArray();
        foreach (var result in batteryResults)
        {
            if (result.error is not null)
            {
                logger.LogError("Invalid response from XT socket");
                continue;
            }

            // Entries whose value is not a JSON array are skipped silently, unlike error entries,
            // which are logged.
            if (result.GetValue() is not JArray dataArray)
            {
                continue;
            }
            
            List<BatteryMsg> batteryMsgList;
            try
            {
                // Round-trips the Newtonsoft JArray through its JSON text so System.Text.Json can
                // bind it to BatteryMsg.
                batteryMsgList = JsonSerializer.Deserialize<List<BatteryMsg>>(dataArray.ToString() ?? "[]") ?? [];
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to deserialize socket message");
                continue;
            }
            
            if (batteryMsgList.Count == 0)
            {
                continue;
            }
            
            // Slot is the battery's index within its response array, so two batteries give slots 0
            // and 1.
            for (var i = 0; i < batteryMsgList.Count; i++)
            {
                var battery = batteryMsgList[i];
                yield return new SmartBatteryInfo
                {
                    Slot = i,
                    PackageName = _programId,
                    CurrentCapacity = battery.CurrrentCapacity,
                    CurrentCharge = battery.CurrrentCharge,
                    BatteryId = battery.Id,
                    CycleCount = battery.CycleCount,
                    Manufacturer = manufacturerName,
                    SerialNo = battery.SerialNo,
                    Health = battery.Health,
                    Level = battery.BatteryLevel,
                    ManufacturerDate = battery.Manufactured,
                    PartNumber = battery.PartNo,
                    RatedCapacity = battery.RatedCapacity
                };
            }
        }
    }

    private async Task<SmartInfoMessage> GetSmartInfoMsg()
    {
        var socketInfo = GetInfo();
        // The device id comes from the MobiControl config, fetched through MediatR.
        var config = await sender.Send(new GetMobiControlConfigQuery());
        return new SmartInfoMessage
        {
            DeviceId = config.DeviceId,
            Offset = (int) DateTimeOffset.Now.Offset.TotalMinutes,
            PackageName = _programId,
            VersionCode = AgentHelper.GetDorriRoVersionCode(),
            InputJson = socketInfo?.GetValue(BatteriesInfo)?.ToString() ?? "",
            Time = DateTimeOffset.Now.ToUnixTimeMilliseconds(),
        };
    }
    
    private JObject? GetInfo()
    {
        XTSResponse? batteryInfoResponse = null;
        try
        {
            // Synchronous info call; any exception is logged and treated like a missing response.
            batteryInfoResponse =
                _ipc?.GetInfo([new Request(BatteriesInfo)]);
        }
        catch (Exception)
        {
            logger.LogError("Failed to get info from XT Socket");
        }
                
        if (batteryInfoResponse is null || !batteryInfoResponse.status.Is(XTSStatus.XTS_STATUS_OK))
        {
            return null;
        }
        
        var infoData = JObject.Parse(batteryInfoResponse.value ?? "");
        // Replaces the raw battery entry with copies that carry the shared manufacturer and socket
        // details.
        infoData[BatteriesInfo] = GetBatteryArrayResponse(infoData);
        return infoData;
    }
            
    /// <summary>
    /// Builds a new array in which each battery object also holds the top-level mfg and sockInfo
    /// values, so each entry stands on its own.
    /// </summary>
    private static JArray GetBatteryArrayResponse(JObject infoData)
    {
        if (!infoData.ContainsKey(BatteriesInfo))
        {
            return [];
        }
        
        var batteriesData = infoData.GetValue(BatteriesInfo)?.ToObject<JArray>();
        var batteriesArray = new JArray();

        for (var i = 0; i < batteriesData?.Count; i++)
        {
            // Entries that do not convert to a JSON object are dropped from the result.
            var innerBatteryArray = batteriesData[i].ToObject<JObject>();
            if (innerBatteryArray is not null)
            {
                // An empty string stands in when the top-level mfg or sockInfo value is missing.
                innerBatteryArray[Manufacturer] = infoData.GetValue(Manufacturer) ?? "";
                innerBatteryArray[SocketInfo] = infoData.GetValue(SocketInfo) ?? "";
                batteriesArray.Add(innerBatteryArray);
            }
        }

        return batteriesArray;
    }

    private async Task<string> DiscoverProgramId()
    {
        // Discovery waits at most one second before the token cancels it.
        var cts = new CancellationTokenSource(TimeSpan.FromSeconds(1));
        var sockets = await xts.DiscoverAsync("laptop", "smartbattery", cts.Token);
        cts.Dispose();

        if (sockets.Count == 0)
        {
            logger.LogError("No sockets found in device");
            return string.Empty;
        }

        // If several sockets match, only the first one's program id is used.
        return sockets[0].ProgramId;
    }

    private async Task<Ipc?> ConnectSocket(string progId)
    {
        Ipc? conn = null;
        try
        {
            // The connection attempt is likewise limited to one second.
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(1));
            conn = await xts.ConnectAsync(_programId,
                null,
                cts.Token);
            cts.Dispose();
        }
        catch (Exception ex)
        {
            // A failed or timed-out connect is logged here, and null is returned so Fetch ends
            // without results.
            logger.LogError("XT Socket connection failed for  {ProgId}: {Error}", _programId, ex.Message);
        }

        return conn;
    }
}
