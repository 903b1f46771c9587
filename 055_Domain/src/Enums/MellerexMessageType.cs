/*
 * Message type codes grouped by tens, with aliases sharing the same numbers.
 */
namespace Domain.Enums;

public enum MellerexMessageType {
    FROM_CHAT_AGENT = 0,
    MUX_MESSAGE = 1,
    WAKE_UP = 10,
    STATUS = 11,
    LOG_LEVEL = 20,
    COMM_CONNECTED = 30,
    COMM_DISCONNECTED = 31,
    MELLEREX_CONFIG = 50,
    DEVICE_NAME = 51,
    SUPPORT_QUEUE = 52,
    INIT = 1000,
    // Names the callers use for the values above
    MuxMessage = MUX_MESSAGE,
    WakeUp = WAKE_UP,
    Status = STATUS,
    SetLogLevel = LOG_LEVEL,
    CommConnected = COMM_CONNECTED,
    CommDisconnected = COMM_DISCONNECTED,
    MellerexConfig = MELLEREX_CONFIG,
    SetDeviceName = DEVICE_NAME,
    SupportQueueConfig = SUPPORT_QUEUE,
    /// <summary>
    /// None is 1001, not 0, so an unset value reads as FROM_CHAT_AGENT rather than None.
    /// </summary>
    None = 1001
}
