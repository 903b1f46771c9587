namespace Dratavo.DorriRo.Framework.CommConnections.Common
{
    /// <summary>
    /// The defined DorriRo CoreComm/LANDANIX/DS commands allowed for Client/Device/Server connected using Comm-API
    /// This list is copied from Comm-API's MsgType class
    /// </summary>
    public enum DorriRoMessageType
    {
        // There are 16 types of COMM-API messages. New message types should be added to the end.
        // The message types is limited to 256 types, and these are the remaining message types
        // supported by COMM-API after taking into account for legacy CoreComm messages.
        CookedDataMcMsg = 0xF0,
        AgentConfigMcMsg,
        DeviceInfoMcMsg,
        DeviceConnectMcMsg,
        DeviceMuxMsg,
        IcuNoticeMcMsg,
        SmartBatteryInfoMcMsg,
        MellerexConfigMsg,
        //new commands for MobiCamera (Streaming)
        CameraMuxMsg,
        ContainerMsg,
        StreamFrameMsg
    }
}
