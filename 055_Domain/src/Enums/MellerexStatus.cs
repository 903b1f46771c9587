/*
 * Connection status codes; negative values mean not installed or disabled, and 3 to 5 extend
 * beyond CONNECTED.
 */
namespace Domain.Enums;

public enum MellerexStatus {
    NOT_INSTALLED = -2,
    DISABLED = -1,
    DISCONNECTED = 0,
    CONNECTING = 1,
    CONNECTED = 2,
    // Names the callers use
    NotInstalled = NOT_INSTALLED,
    Running = 3,
    DorriRoChatNotAvailable = 4,
    AgentLogin = 5
}
