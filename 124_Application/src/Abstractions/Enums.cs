// Enums the callers name that stood nowhere. Values come from their twins (135 DeviceMessageSubtypeCode,
// 005 NotifyConfig/WatchlistNotifier topic ids, 134 LostDeviceAction, 135's LandanixMessageType and check-in reply);
// other members take the next free values.

namespace Application.Core.Comm
{
    public enum AgentStatusKind { INCOMPATIBLE = -1, UNKNOWN = 0, COMPATIBLE = 1 }

    public enum HeartHealthKind { UNREADY, BEATING, DEAD, NoClient, NoHeartBeat, GoodHeartBeat, BadHeartBeat }
}

namespace Application.Core.Comm.Abstractions
{
    // The numbers the device server (135) reads are taken from its LandanixMessageType, so the two sides can't drift.
    public enum BaseDorriRoMsgKind
    {
        DEVICE_MUX_MSG = Dratavo.DorriRo.Framework.Intercom.LandanixMessageType.DeviceMux,
        COOK_DATA_MSG = 240,
        DEVICE_CONNECT_MSG = Dratavo.DorriRo.Framework.Intercom.LandanixMessageType.DeviceConnect,
        PULSE_MSG = 242,
        SMART_INFO_MSG = Dratavo.DorriRo.Framework.Intercom.LandanixMessageType.SmartBatteryInfo
    }
}

namespace Application.Core.Comm.Contracts.DeviceMux
{
    public enum DeviceMuxMessageKind
    {
        NONE = 0,
        DEVICE_REBALANCE_MSG = 1,
        LIVE_VIEW_MSG = 2,
        CONFIG_SYNC_MSG = 3,
        MELLEREX_CONNECT_MSG = 4,
        WATCHLIST_MSG = 5,
        DATA_DELIVERY_MSG = 6,
        VPN_MSG = 7,
        FD_MSG = 8
    }
}

namespace Application.Core.Comm.Contracts.DeviceConnect
{
    public enum ErrorKind { OK = 200, UNAUTHORIZED = 401 }
}

namespace Application.Features.FMD.Models
{
    public enum FdNotifyMsgType { DEVICE_AT_RISK, DEVICE_AT_LOST, BATTERY_LOW, OUT_OF_HOME }

    public enum FdNotifyType { NONE, TOAST, BANNER }

    [Flags]
    public enum LostDeviceAction { None = 0, Flash = 1, Vibrate = 2, Beep = 4, StopAll = 8 }
}

namespace Application.Features.FMD.AbstractionLayer.Abstractions
{
    public enum FinderType { GPS, BLUETOOTH }
}

namespace Application.Features.FMD.FindMessages
{
    public enum PriorityZone { NORMAL, DANGEROUS, CRITICAL }

    public enum FindFeedEvaluationReason { Timer, LocationChange, BssidChange, BatteryChange }
}

namespace Application.Features.FMD.Strategies.Bluetooth.Models
{
    public enum Proximity { Distant, Close, VeryClose }
}

namespace Application.Features.LiveView.Contracts.Primitives
{
    public enum FenceStatus { NO_FENCE, INSIDE, OUTSIDE, OFF_FENCE, OUT_OF_NETWORK }

    public enum TopicKind { UNCLASSIFIED, STANDARD, CUSTOM, SHARED, WATCHLIST }
}

namespace Application.Features.LiveView.Abstractions
{
    public enum DataTypeKind { String, Integer, Float1, Float2, Float3, Float4, Event }

    public enum StandardEventsMonitorKind { FOREGROUND_APP, BATTERY_DISCHARGE, DEVICE_DROP }

    /// <summary>Standard live-view topics; the values are the topic ids (as in the tray's watchlist map).</summary>
    public enum StandardMonitorKind
    {
        CPU = 1,
        USED_MEMORY = 2,
        USED_STORAGE = 8,
        BATTERY_LEVEL = 40,
        BATTERY_DROP = 42,
        BATTERY_CAPACITY = 46,
        HOURLY_DROP = 60,
        TOTAL_DROP = 61,
        REBOOT_COUNT = 63,
        NETWORK_SWITCH = 80,
        CELL_SIGNAL = 90,
        WIFI_SIGNAL = 110,
        APP_IN_FOREGROUND = 111,
        BATTERY_CHANGE,
        BATTERY_CHARGE_EVENT,
        BATTERY_GAIN,
        BATTERY_HEALTH,
        BATTERY_TEMPERATURE_C,
        BATTERY_TEMPERATURE_F,
        BLUETOOTH,
        BatteryEvent,
        CELL_BAND,
        CELL_CARRIER,
        CELL_NET_TYPE,
        CELL_RSRP,
        CELL_RSRQ,
        CELL_SINR,
        CELL_TOWER_CONNECTED,
        CELL_TOWER_LIST,
        DROP_EVENT,
        DeviceDropEvent,
        ForegroundEvent,
        LOCATION,
        SPEED_KPH,
        SPEED_MPH,
        VIRUS_SCAN,
        WIFI_AVAILABLE_ACCESS_POINTS,
        WIFI_BSSID,
        WIFI_CHANNEL,
        WIFI_DISCONNECTS,
        WIFI_SSID
    }
}

namespace Application.Features.LiveView.Monitors.StandardEventMonitors
{
    /// <summary>Keys of keyed services the monitors ask for.</summary>
    public enum ModuleMonitorKind { DeviceDropEntryProd }
}

namespace Application.Features.OI.Watchlist.Evaluators.Abstractions
{
    public enum SharedTopicOccurType { CONSECUTIVE }

    public enum SharedTopicOperator { EQUALS, NOTEQUALS, GREATER, GREATEREQUAL, LESS, LESSEQUAL, CONTAINS, STARTSWITH, ENDSWITH }
}

namespace Application.Features.OI.Watchlist.Services
{
    /// <summary>Watchlist kinds; the values are the topic ids the tray maps to names.</summary>
    public enum WatchlistKind
    {
        CPU = 1,
        USED_MEMORY = 2,
        USED_STORAGE = 8,
        BATTERY_LEVEL = 40,
        BATTERY_DISCHARGE = 42,
        BATTERY_CAPACITY = 46,
        HOURLY_DROPS = 60,
        TOTAL_DROPS = 61,
        DEVICE_REBOOTS = 63,
        NETWORK_SWITCHES = 80,
        CELLULAR_SIGNAL = 90,
        WIFI_SIGNAL = 110,
        SHARED_TOPIC = 5000
    }
}

// Namespaces that files import and that hold nothing they use.
namespace Application.Core.Extensions { }
namespace Application.Core.Live { }
namespace Application.Core.LiveView { }
namespace Application.Features.FMD { public static class Fixtures { } }
namespace Application.Features.FMD.IndoorMapQR { }
namespace Application.Features.FMD.Upload { }
namespace Application.Features.OI.Collection.RealtimeCollectors { }
namespace Application.Features.OI.Collection.WatchlistEvent { }
namespace Application.Features.XMsg.Commands.SendXmsg { }
namespace PRIDARA.Domain { }
