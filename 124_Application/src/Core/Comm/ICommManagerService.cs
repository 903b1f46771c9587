using Application.Core.Comm.Contracts.DeviceMux;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes.Messages;

namespace Application.Core.Comm;

/// <summary>The agent's Comm link to the Ida server.</summary>
public interface ICommManagerService
{
    int ReconnectionCount { get; set; }
    bool IsConnected { get; }
    bool IsAuthenticated { get; set; }
    AgentStatusKind AgentStatus { get; set; }
    Task Start();
    Task SendPulse();
    Task SendDeviceConnect();
    Task<CommTestMsg> SendCommTestMsg(CommTestMsg msg);
    Task SendMuxMessage(DeviceMuxMessage message);
    Task<DeviceMuxMessage> SendVpnMessage(DeviceMuxMessage message);
    Task<DeviceMuxMessage> WaitDeviceMuxMessageWithType(DeviceMuxMessageKind kind, int timeout);
    Task<CookedDataMessage> SendCookedDataMessage(CookedDataMessage message);
    Task SendMellerexMux(MuxMsg message);
    Task SendSmartInfoMsg(SmartInfoMessage message);
    Task Stop();
    Task ConnectAsync();
    void RegisterPriorityServer(string server, int priority);
    Task StockServerInfos();
    string CurrentlyConnectedTo { get; }
}

