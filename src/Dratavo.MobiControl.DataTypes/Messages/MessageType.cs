namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// Type numbers of the device-management messages.
    /// </summary>
    public enum MessageType
    {
        AckError = 1,
        Alert = 2,
        BinaryData = 3,
        ClientInfo = 4,
        ContentInfo = 5,
        DeviceAdmin = 6,
        DeviceInfo = 7,
        DeviceNotify = 8,
        DeviceRegistration = 9,
        DeviceUnenroll = 10,
        DirectoryRequest = 11,
        ExchangeFile = 12,
        FileBlock = 13,
        FileInfo = 14,
        HoneywellRml = 15,
        InstallStatus = 16,
        Lbs = 17,
        PingServer = 18,
        PrepareForRemoteControl = 19,
        RemoteControlLog = 20,
        RuleChangedNotify = 21,
        SendMessageToDevices = 22,
        SendScriptToDevice = 23,
        SendScriptToDevices = 24,
        ServerAdmin = 25,
        ServerConnectionRebalance = 26,
        StartRemoteControl = 27,
        Mux = 28,
        RemoteCall = 55,
        ProcessJobs = 60,
        ProcessFileSyncJob = 61,
        StartTunnelling = 102
    }
}
