/*
 * Keeps one CommClient connection to a server taken from a priority queue and sends typed messages
 * over it. ConnectAsync disposes any previous client and dequeues the next server, refilling the
 * queue from the MobiControl config and LANDANIX options when it is empty. It then connects either
 * directly or through the proxy configured for the current network interface, and reports
 * connection changes through CommClientConnectionReceiver. Every send checks the connection, and
 * all but device-connect also check IsAuthenticated; a send that throws calls ConnectAsync, which
 * moves on to the next queued server. Request-style sends wait a fixed time for the matching reply
 * type and return null when none arrives.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Abstractions;
using Application.Core.Comm.Abstractions;
using Application.Core.Comm.Contracts.DeviceConnect;
using Application.Core.Comm.Contracts.DeviceMux;
using Application.Core.Comm.DataTypes;
using Application.Core.Comm.Events;
using Application.Core.MobiControl;
using Application.Core.Options.ServerConfigs;
using Domain.ValueObjects;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.MobiControl.DataTypes.Messages;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Application.Core.Comm.Contracts.CommPulse;

namespace Application.Core.Comm;

public sealed class CommManagerService : ICommManagerService
{
    /// <summary>
    /// Lower priority values are dequeued first, so GetServerInfo hands out priority-3 entries
    /// before the priority-4 deployment server.
    /// </summary>
    private readonly PriorityQueue<ServerInfo, int> _servers = new();
    private readonly ILogger<ICommManagerService> _logger;

    private readonly IPublisher _publisher;
    private readonly ISender _sender;
    private readonly IServiceProvider _provider;
    private readonly IOptionsMonitor<LandanixConfig> _landanixOptions;
    private readonly IExternalApi<ConnectedNetwork> _networkInterfaceApi;
    /// <summary>
    /// The server most recently dequeued by ConnectAsync; it stays set even when connecting to it
    /// fails.
    /// </summary>
    private ServerInfo? _currentServerInfo;
    private byte _messageId = 0;
    /// <summary>
    /// Replaced on every ConnectAsync, and only events from the current instance are published.
    /// </summary>
    private CommClient? _comm;

    public int ReconnectionCount { get; set; } = 0;

    /// <summary>
    /// Wraps on write: when ++MessageId computes 255, that value becomes the id while the stored
    /// counter becomes 0, so ids run 1 through 255 and then restart at 1.
    /// </summary>
    private byte MessageId
    {
        get => _messageId;
        set => _messageId = value == 255 ? (byte)0 : value;
    }


    public CommManagerService(
        ILogger<ICommManagerService> logger, IPublisher publisher, ISender sender,
        IServiceProvider provider, IOptionsMonitor<LandanixConfig> landanixOptions, IExternalApi<ConnectedNetwork> networkInterfaceApi)
    {
        _provider = provider;
        _logger = logger;
        _publisher = publisher;
        _sender = sender;
        _landanixOptions = landanixOptions;
        _networkInterfaceApi = networkInterfaceApi;
    }

    /// <summary>
    /// False when no client has been created yet.
    /// </summary>
    public bool IsConnected => _comm?.DataLink.IsConnected ?? false;

    /// <summary>
    /// Set by code outside this class and reset to false by ConnectAsync on each attempt; most send
    /// paths refuse to send while it is false.
    /// </summary>
    public bool IsAuthenticated { get; set; } = false;
    
    public AgentStatusKind AgentStatus { get; set; } = AgentStatusKind.UNKNOWN;

    public async Task Start()
    {
        const bool isSuccess = true;
        _logger.LogInformation("Starting");
        // The non-short-circuiting & makes every Register call run even if an earlier one returns
        // false; the combined result is discarded.
        _ = isSuccess &
        MessageFactory.Register<CommPulseMessage>() &
        MessageFactory.Register<CommTestMsg>() &
        MessageFactory.Register<DeviceConnectMessage>() &
        MessageFactory.Register<DeviceMuxMessage>() &
        MessageFactory.Register<CookedDataMessage>() &
        MessageFactory.Register<MellerexMuxMsg>();
        MessageFactory.Register<SmartInfoMessage>();
        
        // The message types are registered above, before this first connection attempt.
        await ConnectAsync();
    }

    public async Task SendPulse()
    {
        await _Send(new CommPulseMessage());
    }

    public async Task SendDeviceConnect()
    {
        var result = await _sender.Send(new GetDeviceConnectPayload());
        // Skips the authentication check, so it can go out while IsAuthenticated is still false
        // after a connect.
        await _Send(result, skipAuthentication: true);
    }

    public async Task<CommTestMsg?> SendCommTestMsg(CommTestMsg msg)
    {
        // This resolves to the CommTestMsg overload, which needs authentication and assigns no id.
        if (!await _Send(msg))
        {
            return null;
        }

        CommTestMsg? response = null;
        try
        {
            // Waits up to 120 seconds for a COMM_TEST message; a timeout is logged and the method
            // returns null.
            var message = await _comm?.WaitMessageAsync((byte)EMessage.COMM_TEST, 120 * 1000);
            response = message as CommTestMsg;
        }
        catch (TaskCanceledException _)
        {
            _logger.LogError("Error waiting for CommTest response");
        }

        return response;
    }

    public async Task SendMuxMessage(DeviceMuxMessage message)
    {
        _logger.LogInformation("Sending MUX: {Type}", message.MessageType);
        _logger.LogDebug("Sending MUX Payload: {Body}", message.Payload);
        await _Send(message);
    }

    public async Task<DeviceMuxMessage?> SendVpnMessage(DeviceMuxMessage message)
    {
        if (!await _Send(message))
        {
            return null;
        }

        DeviceMuxMessage? response = null;

        try
        {
            // Only a VPN_MSG reply within 3 seconds is returned; other DEVICE_MUX messages are
            // forwarded while waiting, and a timeout yields null.
            response = await WaitDeviceMuxMessageWithType(DeviceMuxMessageKind.VPN_MSG, 3000);
        }
        catch (TaskCanceledException e)
        {
            _logger.LogError("Error waiting for vpn response, vpn data is not saved in server: {Exception}", e.Message);
        }

        return response;
    }

    /// <summary>
    /// Returns the first DEVICE_MUX message of the given kind and throws TaskCanceledException on
    /// timeout or a null message. Each wait gets the full timeout, and the token is only checked
    /// between messages, so the total wait can exceed timeout when other kinds keep arriving.
    /// </summary>
    public async Task<DeviceMuxMessage> WaitDeviceMuxMessageWithType(DeviceMuxMessageKind kind, int timeout)
    {
        var cancellationTokenSource = new CancellationTokenSource(timeout);
        CancellationToken cancellationToken = cancellationTokenSource.Token;
        while (!cancellationToken.IsCancellationRequested)
        {
            DeviceMuxMessage? response;

            try
            {
                response = await _comm?.WaitMessageAsync((byte)EMessage.DEVICE_MUX, timeout) as DeviceMuxMessage;
            }
            catch (TaskCanceledException _)
            {
                throw new TaskCanceledException("server not sending any response");
            }

            if (response is null)
            {
                throw new TaskCanceledException("server send null message");
            }

            if (response.MessageType == kind)
            {
                return response;
            }

            // Messages of other kinds are passed on as received commands, so they are handled
            // while waiting here.
            await _sender.Send(new DeviceMuxMessageReceivedCommand(response));
        }

        throw new TaskCanceledException();
    }

    public async Task<CookedDataMessage?> SendCookedDataMessage(CookedDataMessage message)
    {
        if (!await _Send(message))
        {
            return null;
        }

        CookedDataMessage? response = null;
        try
        {
            // The reply window for cooked data is 1 second.
            var m = await _comm?.WaitMessageAsync((byte)EMessage.COOKED_DATA, 1000);
            response = m as CookedDataMessage;
        }
        catch (TaskCanceledException _)
        {
            _logger.LogError("Error waiting for cook response, because deserialization failed in server");
        }

        return response;
    }

    public async Task SendMellerexMux(MuxMsg message)
    {
        // Resolves to the MuxMsg overload, which sends without an id and reports no result.
        await _Send(message);
    }
    
    public async Task SendSmartInfoMsg(SmartInfoMessage message)
    {
        _logger.LogDebug("Sending SmartInfoMsg : {Message}", message.InputJson);
        await _Send(message);
    }

    /// <summary>
    /// Main send path: refuses when disconnected, or when unauthenticated unless skipAuthentication
    /// is set. A thrown send error triggers a reconnect to the next queued server and returns
    /// false; the message is not resent.
    /// </summary>
    private async Task<bool> _Send(BaseDorriRoMessage message, bool skipAuthentication = false)
    {
        if (!IsConnected)
        {
            _logger.LogError("Cannot send message since comm is in disconnected state");
            return false;
        }

        
        if (!skipAuthentication && !IsAuthenticated)
        {
            _logger.LogError("Cannot send message since comm is not authenticated");
            return false;
        }
        // The id is assigned only after both checks pass, so rejected messages do not use up an
        // id.
        message.Id = ++MessageId;
        _logger.LogInformation("Sending message #{Id} {Message}", message.Id.ToString(), message.GetType().Name);
        try
        {
            _comm!.Send(message);
            return true;
        }
        catch (Exception e)
        {
            _logger.LogError("Unable to send COM message: {Error}", e.Message);
            await ConnectAsync();
        }

        return false;
    }

    /// <summary>
    /// Requires both connection and authentication, assigns no id, and on a send error reconnects
    /// without telling the caller.
    /// </summary>
    private async Task _Send(MuxMsg message)
    {
        if (!IsConnected || !IsAuthenticated)
        {
            _logger.LogError("Cannot send message since => Connected: {Connected}, Authenticated: {Authenticated}",
                IsConnected.ToString(), IsAuthenticated.ToString());
            return;
        }

        try
        {
            _comm!.Send(message);
        }
        catch (Exception e)
        {
            _logger.LogError("Unable to send COM message: {Error}", e.Message);
            await ConnectAsync();
        }
    }

    /// <summary>
    /// Unlike the BaseDorriRoMessage overload, this path assigns no message id.
    /// </summary>
    private async Task<bool> _Send(CommTestMsg message)
    {
        if (!IsConnected || !IsAuthenticated)
        {
            _logger.LogError("Cannot send message since => Connected: {Connected}, Authenticated: {Authenticated}",
                IsConnected.ToString(), IsAuthenticated.ToString());
            return false;
        }

        try
        {
            _comm!.Send(message);
            return true;
        }
        catch (Exception e)
        {
            _logger.LogError("Unable to send COM message: {Error}", e.Message);
            await ConnectAsync();
        }

        return false;
    }

    public Task Stop()
    {
        _logger.LogInformation("Stopping");
        // Nothing in this class reads this field.
        ReconnectionCount = -1;
        if (_comm is not null)
        {
            // Unsubscribing before Disconnect keeps any event raised during teardown from reaching
            // CommClientConnectionReceiver.
            _comm.Connected -= CommClientConnectionReceiver;
            _comm.Disconnect();
            _comm.Dispose();
        }

        _logger.LogInformation("Stopped");
        return Task.CompletedTask;
    }

    public async Task ConnectAsync()
    {
        _logger.LogInformation("CommClient attempting to connect");
        
        if (_comm is not null)
        {
            _comm.Connected -= CommClientConnectionReceiver;
            _comm.Disconnect();
            _comm.Dispose();
        }

        // A new client is resolved for every attempt, and the old one is already detached and
        // disposed above.
        _comm = _provider.GetRequiredService<CommClient>();
        _comm.CommVersion = CommVersion.V2_08;
        // A fresh unique name per client lets CommClientConnectionReceiver ignore events raised by
        // older clients; the link it names exists only once connected.
        var name = $"DorriRo-{Guid.NewGuid()}";
        _comm.PulseEnabled = true;
        _comm.Connected += CommClientConnectionReceiver;

        // Each call dequeues one server, so repeated calls walk through the queue by priority and
        // refill it when it is empty.
        _currentServerInfo = await GetServerInfo();
        if (_currentServerInfo is null)
        {
            _logger.LogError("Unable to find a suitable host address for DorriRo!");
            // The client created above stays subscribed but is never connected in this case.
            return;
        }

        var iface = await _networkInterfaceApi.Fetch().FirstOrDefaultAsync();
        // With no interface reported this is an empty string, which selects the all-empty proxy
        // entry and therefore a direct connection.
        var translated = iface?.Value ?? "";

        var config = await _sender.Send(new GetMobiControlConfigQuery());
        var exclusions = config.Exclusions(translated);
        // Reset before connecting, so the previous server's authentication and status never carry
        // over.
        IsAuthenticated = false;
        AgentStatus = AgentStatusKind.UNKNOWN;
        bool isSuccess = false;
        // Proxy connection is used when the server URI appears in the exclusions returned for the
        // current interface and that interface's entry names a proxy host. Interfaces other than
        // Ethernet, Wi-Fi and Cellular fall through to an all-empty proxy entry; an entry without
        // a host connects directly.
        if (exclusions.Contains(_currentServerInfo!.AsUri) && translated switch
            {
                _ when translated == "Ethernet" => new ProxyConnectionInfo(config.EthernetProxyType,
                    config.EthernetProxyHost,
                    config.EthernetProxyPort, config.EthernetProxyAuthUsername, config.EthernetProxyAuthPassword,
                    config.EnableEthernetProxyAuth == 1),
                _ when translated == "Wi-Fi" => new ProxyConnectionInfo(config.WifiProxyType, config.WifiProxyHost,
                    config.WifiProxyPort,
                    config.WifiProxyAuthUsername, config.WifiProxyAuthPassword, config.EnableWifiProxyAuth == 1),
                _ when translated == "Cellular" => new ProxyConnectionInfo(config.ApnProxyType, config.ApnProxyHost,
                    config.ApnProxyPort,
                    config.ApnProxyAuthUsername, config.ApnProxyAuthPassword, config.EnableApnProxyAuth == 1),
                _ => new ProxyConnectionInfo("", "", 0, "", "", false)
            } is { Host.Length: > 0 } info)
        {
            // The Uri constructor throws on a malformed address.
            var proxy = new System.Net.WebProxy
            {
                Address = new Uri($"{info.Protocol}://{info.Host}:{info.Port}"),
                Credentials = new System.Net.NetworkCredential(info.Username, info.Password)
            };
            
            _logger.LogInformation("CommClient: {Name} connecting to {Server}:{Port} via proxy {Proxy}",
                name, _currentServerInfo.Host, _currentServerInfo.Port, proxy.Address);
            isSuccess = await _comm.ConnectAsync(proxy, _currentServerInfo.Host, _currentServerInfo.Port);
        }
        else
        {
            _logger.LogInformation("CommClient: {Name} connecting to {Server}:{Port}",
                name, _currentServerInfo.Host, _currentServerInfo.Port);
            isSuccess = await _comm.ConnectAsync(_currentServerInfo.Host, _currentServerInfo.Port);
        }

        if (isSuccess)
        {
            // The name is applied only after a successful connect; any Connected event raised
            // during the connect compares against this same client and so still passes the filter.
            _comm.DataLink.Name = name;
        }
        else
        {
            // Called by hand with false so that subscribers see a CommConnectedEvent for the
            // failed attempt before the client is closed and disposed.
            CommClientConnectionReceiver(_comm, isSuccess);
            _comm.Connected -= CommClientConnectionReceiver;
            _comm.Close();
            _comm.Dispose();
        }

        _logger.LogInformation("Connected: {Connected} Encrypted: {Encrypted}", IsConnected, IsAuthenticated);
    }

    /// <summary>
    /// Input that ServerInfo cannot parse is ignored without logging. StockServerInfos clears the
    /// queue, including servers added here.
    /// </summary>
    public void RegisterPriorityServer(string server, int priority)
    {
        if (ServerInfo.TryParse(server, out var info))
        {
            _logger.LogInformation("Adding server {@ServerInfo} with priority {Priority}", info, priority);
            _servers.Enqueue(info, priority);
        }
    }

    /// <summary>
    /// Refills the queue at most once; it returns null only when the configuration also yields no
    /// parsable server.
    /// </summary>
    private async Task<ServerInfo?> GetServerInfo()
    {
        if (_servers.Count == 0)
        {
            await StockServerInfos();
        }

        if (_servers.Count == 0)
        {
            return null;
        }

        return _servers.Dequeue();
    }

    /// <summary>
    /// Rebuilds the queue from scratch. For example, ServerAddresses "a:1,b:2" adds two entries at
    /// priority 3 alongside the LANDANIX public addresses, and the deployment server goes in at 4.
    /// PriorityQueue does not keep insertion order among equal priorities.
    /// </summary>
    public async Task StockServerInfos()
    {
        if (_servers.Count > 0)
        {
            _servers.Clear();
        }

        var config = await _sender.Send(new GetMobiControlConfigQuery());

        var servers = config.ServerAddresses.Split(',');
        foreach (var server in servers)
        {
            if (ServerInfo.TryParse(server, out var info))
            {
                EnqueueServer(info, 3);
            }
        }

        if (ServerInfo.TryParse(config.DeploymentServer, out var deploymentServer))
        {
            EnqueueServer(deploymentServer, 4);
        }

        foreach (var server in _landanixOptions.CurrentValue.PublicServerAddress)
        {
            if (ServerInfo.TryParse(server, out var info))
            {
                EnqueueServer(info, 3);
            }
        }
    }

    /// <summary>
    /// Filters events by link name so that late events from replaced clients are dropped, then
    /// publishes the connect result. Being async void, a failure inside Publish is not observed by
    /// the raiser.
    /// </summary>
    private async void CommClientConnectionReceiver(object? comm, bool e)
    {
        var sender = (comm as CommClient)?.DataLink?.Name;
        if (_comm?.DataLink?.Name != sender)
        {
            return;
        }

        await _publisher.Publish(new CommConnectedEvent(e));
    }

    /// <summary>
    /// Shows ":" before any server has been dequeued, and still shows the last server after a
    /// failed connect.
    /// </summary>
    public string CurrentlyConnectedTo => $"{_currentServerInfo?.Host}:{_currentServerInfo?.Port}";
    
    private void EnqueueServer(ServerInfo info, int priority)
    {
        var excludedServers = new List<string>();
        if (excludedServers.Contains(info.AsUri))
        {
            _logger.LogError("Cannot register {@Server} as it is EXCLUDED!", info);
            return;
        }
        _logger.LogInformation("Pushing server {@Server} with priority {Priority}", info, priority);
        _servers.Enqueue(info, priority);
    }
}

/// <summary>
/// Proxy settings for one interface, turned into the WebProxy address and credentials in
/// ConnectAsync; a Host of length 0 means connect directly.
/// </summary>
public record ProxyConnectionInfo
(
    string Protocol,
    string Host,
    int Port,
    string Username,
    string Password,
    bool AuthEnabled
);
