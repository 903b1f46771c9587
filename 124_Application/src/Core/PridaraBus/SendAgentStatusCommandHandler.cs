/*
 * Collects a snapshot of device, configuration and connectivity state and sends it to the UI as
 * one "agent_status" IpcMessage whose Data is a TrayStatusPayload. Values come from MediatR
 * queries sent through ISender, options monitors, the key-value store, several external APIs, and
 * in-memory stores such as the live-view data store and the find-session cache. Each source is
 * read in turn before the payload is built. Nothing here catches exceptions, so any source that
 * throws ends the handler and no message is written.
 */
using Application.Core.Comm;
using Application.Core.LiveView;
using Application.Core.MobiControl;
using Application.Core.Options.ServerConfigs;
using Application.Core.XacBus;
using Application.Core.PridaraBus.Models;
using Application.Abstractions;
using Application.Features.FMD.Cache;
using Application.Features.LiveView.Abstractions;
using Domain.ValueObjects;
using Humanizer;
using MediatR;
using Microsoft.Extensions.Options;

namespace Application.Core.PridaraBus;

internal class SendAgentStatusCommandHandler : IRequestHandler<SendAgentStatusCommand>
{
    private readonly ISender _sender;
    private readonly IPridaraConnection _pipe;
    private readonly IOptionsMonitor<ProfOiConfig> _profile;
    private readonly IOptionsMonitor<VpnConfig> _vpnProfile;
    private readonly IOptionsMonitor<WatchlistConfig> _watchList;
    private readonly IKeyValueStore _keyValueStore;
    private readonly ICommManagerService _comm;
    private readonly IExternalApi<SmartBatteryInfo> _smApi;
    private readonly ISystemDetailsApi _systemDetails;
    private readonly ILiveViewDataStore _dataStore;
    private readonly MellerexStatusHandler _mellerexStatusHandler;
    private readonly FindSessionCache _cache;
    private readonly IExternalApi<CellularInfo> _cellularApi;
    private readonly IExternalApi<WifiInfo> _wifiApi;
    private readonly IExternalApi<ConnectedNetwork> _connectionApi;
    
    public SendAgentStatusCommandHandler(IPridaraConnection pipe, 
        ISender sender,
        IOptionsMonitor<ProfOiConfig> profile,
        IOptionsMonitor<WatchlistConfig> watchlist,
        IKeyValueStore keyValueStore,
        ICommManagerService comm,
        IExternalApi<SmartBatteryInfo> smApi,
        ISystemDetailsApi systemDetails,
        ILiveViewDataStore dataStore,
        MellerexStatusHandler mellerexStatusHandler,
        FindSessionCache cache,
        IExternalApi<CellularInfo> cellularApi,
        IExternalApi<WifiInfo> wifiApi,
        IExternalApi<ConnectedNetwork> connectionApi,
        IOptionsMonitor<VpnConfig> vpnProfile
        )
    {
        _pipe = pipe;
        _sender = sender;
        _profile = profile;
        _vpnProfile = vpnProfile;
        _watchList = watchlist;
        _keyValueStore = keyValueStore;
        _comm = comm;
        _smApi = smApi;
        _systemDetails = systemDetails;
        _mellerexStatusHandler = mellerexStatusHandler;
        _dataStore = dataStore;
        _cache = cache;
        _cellularApi = cellularApi;
        _wifiApi = wifiApi;
        _connectionApi = connectionApi;
    }

    /// <summary>
    /// Reads happen in a fixed order, each awaited before the next. The cancellation token goes to
    /// the MediatR sends, the async enumerations, the key-value read and the final write, but not
    /// to GetSystemDetails.
    /// </summary>
    public async Task Handle(SendAgentStatusCommand request, CancellationToken token)
    {
        // get device details
        var status = new IpcMessage { Kind = "agent_status", Data = null };
        var mobiCore = await _sender.Send(new GetMobiControlConfigQuery(), token);
        var sessionTimeOut = await _sender.Send(new GetSessionTimeOutCommand(), token);
        var systemDetails = await _systemDetails.GetSystemDetails();
        // The whole battery sequence is materialised into a list, but only its count is used
        // below: a non-empty list sets SocketStatus to true.
        var bat = await _smApi.Fetch().ToListAsync(token);
        // FirstAsync takes the first item from the cellular stream and throws if the stream ends
        // without yielding one. The same holds for the Wi-Fi and connected-network reads.
        var cellInfo = await _cellularApi.Fetch().FirstAsync(token);
        var wifiInfo = await _wifiApi.Fetch().FirstAsync(token);
        // Analysis profiles and VPN configs are counted together, so 3 profiles and 2 VPN entries
        // give 5. CurrentValue returns the options as they stand at the moment of the call.
        int analysisProfile = _profile.CurrentValue.Profiles.Length + _vpnProfile.CurrentValue.VpnConfigData.Length;
        
        var conn = await _connectionApi.Fetch().FirstAsync(token);
        
        // IsConnected needs a network value other than "NA" and a non-null comm service that
        // reports both connected and authenticated. Server falls back to DeploymentServer when
        // ServerAddresses is null or empty. LastUpload reads the "last_cook_time" key and uses an
        // empty string when the store returns null. WatchlistStatus and LostDeviceStatus are
        // counts rather than flags.
        var payload = new TrayStatusPayload
        {
            IsConnected = conn.Value != "NA" && _comm is { IsConnected: true, IsAuthenticated: true },
            DeviceName = mobiCore.DeviceName,
            DeviceModel = systemDetails.Model,
            DeviceOs = systemDetails.OsVersion,
            AgentVersion = AgentHelper.GetDorriRoVersionString(),
            Server = !string.IsNullOrEmpty(mobiCore.ServerAddresses) ? mobiCore.ServerAddresses : mobiCore.DeploymentServer,
            ConnectedNetwork = conn.Value,
            AnalysisProfile = analysisProfile,
            Delivery = _profile.CurrentValue.DeliverySource,
            CommunicationStatus = _profile.CurrentValue.DeliverySource,
            LastUpload = await _keyValueStore.Get("last_cook_time", token) ?? "",
            SocketStatus = bat.Count != 0,
            SocketVersion = "SocketVersion",
            MellerexStatus = _mellerexStatusHandler.GetMellerexStatus(),
            LiveViewStatus = _dataStore.SessionCount(),
            WatchlistStatus = _watchList.CurrentValue.Profiles.Length,
            LostDeviceStatus = _cache.LostDevicesCount,
            CellularCarrierName = cellInfo.Carrier,
            WifiNetworkName = wifiInfo.Ssid,
            SessionExpireTime = sessionTimeOut
        };

        // Data stays null until every value has been gathered, so the message is only ever written
        // with a complete payload.
        status.Data = payload;
        await _pipe.Write(status, token);
    }

}
