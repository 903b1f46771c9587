/*
 * Values for WebMessage.Type. AgentCommHandler handles CommConnected and CommDisconnected itself
 * and passes every other type to ExecuteRequest.
 */
namespace SolvaVik.Enums;

public enum WebMessageType
{
    ToAgentMux,
    ToClientMux,
    SessionEnded,
    ShowWindow,
    MinimizeToTray,
    Notification,
    NotificationDismiss,
    NotificationDismissGroup,
    NotificationEvent,
    ClientStateUpdate,
    WakeUp,
    ConnectionStatusUpdate,
    Log,
    AppDetails,
    LogEventLevel = 20,
    CommConnected = 30,
    CommDisconnected = 31,
    LiveSupportConfiguration = 50,
    DeviceName = 51,
    SupportQueues = 52,
    AttachmentsConfiguration = 53,
}
