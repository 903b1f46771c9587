/*
 * Declares three enums whose members carry Protobuf original names, so the Google.Protobuf runtime
 * can map each C# member to its upper-case proto name, for example when formatting or parsing
 * JSON.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose
{
    /// <summary>
    /// The zero member is the C# default, so an unset or uninitialized value reads as
    /// IotDeviceUnknown.
    /// </summary>
    public enum IOTDeviceType
    {
        [Google.Protobuf.Reflection.OriginalNameAttribute("IOT_DEVICE_UNKNOWN")]
        IotDeviceUnknown = 0,
        [Google.Protobuf.Reflection.OriginalNameAttribute("IOT_BLE_DEVICE")]
        IotBleDevice = 1,
        [Google.Protobuf.Reflection.OriginalNameAttribute("IOT_RFID_TAG")]
        IotRfidTag = 2,
        [Google.Protobuf.Reflection.OriginalNameAttribute("IOT_ZIGBEE_DEVICE")]
        IotZigbeeDevice = 3,
        [Google.Protobuf.Reflection.OriginalNameAttribute("IOT_WIRED_DEVICE")]
        IotWiredDevice = 4,
        [Google.Protobuf.Reflection.OriginalNameAttribute("IOT_TELE_PRESENCE_DEVICE")]
        IotTelePresenceDevice = 5,
        [Google.Protobuf.Reflection.OriginalNameAttribute("IOT_AP_SENSOR")]
        IotApSensor = 6,
    }

    /// <summary>
    /// No zero-valued "none" member exists, so a default or unset value reads as Facebook rather
    /// than as no network.
    /// </summary>
    public enum SocialNetwork
    {
        [Google.Protobuf.Reflection.OriginalNameAttribute("FACEBOOK")]
        Facebook = 0,
        [Google.Protobuf.Reflection.OriginalNameAttribute("TWITTER")]
        Twitter = 1,
        [Google.Protobuf.Reflection.OriginalNameAttribute("LINKEDIN")]
        Linkedin = 2,
    }

    /// <summary>
    /// The default value here is UserEntryEvent.
    /// </summary>
    public enum UserPresenceEventType
    {
        [Google.Protobuf.Reflection.OriginalNameAttribute("USER_ENTRY_EVENT")]
        UserEntryEvent = 0,
        [Google.Protobuf.Reflection.OriginalNameAttribute("USER_IN_ACTIVE_EVENT")]
        UserInActiveEvent = 1,
        [Google.Protobuf.Reflection.OriginalNameAttribute("USER_ACTIVE_EVENT")]
        UserActiveEvent = 2,
        [Google.Protobuf.Reflection.OriginalNameAttribute("USER_EXIT_EVENT")]
        UserExitEvent = 3,
    }
}
