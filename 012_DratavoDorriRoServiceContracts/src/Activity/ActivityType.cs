namespace Dratavo.DorriRo.Service.Contracts.Activity;

/// <summary>
/// Activity type ids as stored with each activity.
/// </summary>
public enum ActivityType
{
    Note = 1,
    Attachment = 2,
    InboundEmail = 3,
    OutboundEmail = 4,
    RemoteControl = 5,
    DeviceScreen = 6,
    DeviceSnapshot = 7,
    DeviceVideo = 8,
    DeviceLog = 9,
    WorkbenchSession = 10,
    OiReport = 11,
    OiTable = 12,
}

public enum DeviceCaptureActivityTypes
{
    Screenshot,
    Recording,
    SessionLog,
    AudioRecording,
    ViewSmartCard,
    ExternalIncidents,
}

/// <summary>
/// Where an activity stands with an external ticketing system.
/// </summary>
public enum ActivitySyncStatus
{
    None,
    Pending,
    Modified,
    Synchronized,
}
