using System.CodeDom.Compiler;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions;

/// <summary>
/// Action type - no need to provide it for 'GET' validation, if it is provided it must be list of ALARM_MANUAL_UPDATE type
/// </summary>
[GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
public enum XiqActionType
{
    [EnumMember(Value = @"MUTE")]
    MUTE = 0,

    [EnumMember(Value = @"UNMUTE")]
    UNMUTE = 1,

    [EnumMember(Value = @"PINNED")]
    PINNED = 2,

    [EnumMember(Value = @"UNPINNED")]
    UNPINNED = 3,

    [EnumMember(Value = @"DISMISSED")]
    DISMISSED = 4,
}

[GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
public enum XiqAnomalySortField
{
    [EnumMember(Value = @"LOCATION")]
    LOCATION = 0,

    [EnumMember(Value = @"SEVERITY")]
    SEVERITY = 1,

    [EnumMember(Value = @"TIME")]
    TIME = 2,

    [EnumMember(Value = @"CATEGORY")]
    CATEGORY = 3,

    [EnumMember(Value = @"ANOMALY_TYPE")]
    ANOMALY_TYPE = 4,

    [EnumMember(Value = @"DEVICE_NAME")]
    DEVICE_NAME = 5,
}

[GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
public enum XiqAnomalyType
{
    [EnumMember(Value = @"POE_STABILITY")]
    POE_STABILITY = 0,

    [EnumMember(Value = @"DFS_RECURRENCE")]
    DFS_RECURRENCE = 1,

    [EnumMember(Value = @"ADVERSE_TRAFFIC")]
    ADVERSE_TRAFFIC = 2,

    [EnumMember(Value = @"PORT_EFFICIENCY")]
    PORT_EFFICIENCY = 3,

    [EnumMember(Value = @"WIFI_CAPACITY")]
    WIFI_CAPACITY = 4,

    [EnumMember(Value = @"WIFI_EFFICIENCY")]
    WIFI_EFFICIENCY = 5,
}

[GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
public enum XiqAuditLogCategory
{
    /// <summary>
    /// Admin / user management (login, roles, lockout, delegated admin)
    /// </summary>
    [EnumMember(Value = @"ADMIN")]
    ADMIN = 0,

    /// <summary>
    /// System-level events (failover, backup, alarms, licenses)
    /// </summary>
    [EnumMember(Value = @"SYSTEM")]
    SYSTEM = 1,

    /// <summary>
    /// Image upgrade and deployment events
    /// </summary>
    [EnumMember(Value = @"DEPLOYMENT")]
    DEPLOYMENT = 2,

    /// <summary>
    /// Device and service configuration changes
    /// </summary>
    [EnumMember(Value = @"CONFIG")]
    CONFIG = 3,

    /// <summary>
    /// Monitoring events (device offline/online)
    /// </summary>
    [EnumMember(Value = @"MONITOR")]
    MONITOR = 4,

    /// <summary>
    /// Alarm-driven application audit events
    /// </summary>
    [EnumMember(Value = @"ALARM")]
    ALARM = 5,
}

/// <summary>
/// The wired interface to capture.
/// </summary>
[GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
public enum XiqCaptureWiredSelection
{
    [EnumMember(Value = @"ALL")]
    ALL = 0,

    [EnumMember(Value = @"ETH0")]
    ETH0 = 1,

    [EnumMember(Value = @"ETH1")]
    ETH1 = 2,

    [EnumMember(Value = @"ETH2")]
    ETH2 = 3,

    [EnumMember(Value = @"ETH3")]
    ETH3 = 4,
}

[GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
public enum XiqClassificationType
{
    [EnumMember(Value = @"LOCATION")]
    LOCATION = 0,

    [EnumMember(Value = @"CLOUD_CONFIG_GROUP")]
    CLOUD_CONFIG_GROUP = 1,

    [EnumMember(Value = @"IP_ADDRESS")]
    IP_ADDRESS = 2,

    [EnumMember(Value = @"IP_SUBNET")]
    IP_SUBNET = 3,

    [EnumMember(Value = @"IP_RANGE")]
    IP_RANGE = 4,
}

[GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
public enum XiqCliResponseCode
{
    [EnumMember(Value = @"UNSPECIFIED")]
    UNSPECIFIED = 0,

    [EnumMember(Value = @"SUCCEED")]
    SUCCEED = 1,

    [EnumMember(Value = @"ERR_DEVICE_NOT_EXIST")]
    ERR_DEVICE_NOT_EXIST = 2,

    [EnumMember(Value = @"ERR_DEVICE_NOT_ACTIVE")]
    ERR_DEVICE_NOT_ACTIVE = 3,

    [EnumMember(Value = @"ERR_SEND_MESSAGE")]
    ERR_SEND_MESSAGE = 4,

    [EnumMember(Value = @"ERR_CLI_EXECUTED")]
    ERR_CLI_EXECUTED = 5,

    [EnumMember(Value = @"ERR_DEVICE_NOT_SUPPORTED")]
    ERR_DEVICE_NOT_SUPPORTED = 6,

    [EnumMember(Value = @"ERR_SIMULATE_NOT_SUPPORTED")]
    ERR_SIMULATE_NOT_SUPPORTED = 7,

    [EnumMember(Value = @"ERR_VERSION_NOT_SUPPORTED")]
    ERR_VERSION_NOT_SUPPORTED = 8,

    [EnumMember(Value = @"ERR_PARSE_FILE")]
    ERR_PARSE_FILE = 9,

    [EnumMember(Value = @"ERR_UNMANAGED_DEVICE")]
    ERR_UNMANAGED_DEVICE = 10,

    [EnumMember(Value = @"ERR_CLI_NOT_SENT")]
    ERR_CLI_NOT_SENT = 11,

    [EnumMember(Value = @"ERR_TIMEOUT")]
    ERR_TIMEOUT = 12,

    [EnumMember(Value = @"ERR_VPN_USING")]
    ERR_VPN_USING = 13,

    [EnumMember(Value = @"CLI_SENT_SUCCEED")]
    CLI_SENT_SUCCEED = 14,

    [EnumMember(Value = @"ERR_CLI_MAX_CLI_LIMIT_EXCEEDED")]
    ERR_CLI_MAX_CLI_LIMIT_EXCEEDED = 15,
}

[GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
public enum XiqClientField
{
    [EnumMember(Value = @"ID")]
    ID = 0,

    [EnumMember(Value = @"CREATE_TIME")]
    CREATE_TIME = 1,

    [EnumMember(Value = @"UPDATE_TIME")]
    UPDATE_TIME = 2,

    [EnumMember(Value = @"ORG_ID")]
    ORG_ID = 3,

    [EnumMember(Value = @"ORG_NAME")]
    ORG_NAME = 4,

    [EnumMember(Value = @"LOCATION_ID")]
    LOCATION_ID = 5,

    [EnumMember(Value = @"LOCATIONS")]
    LOCATIONS = 6,

    [EnumMember(Value = @"HOSTNAME")]
    HOSTNAME = 7,

    [EnumMember(Value = @"MAC_ADDRESS")]
    MAC_ADDRESS = 8,

    [EnumMember(Value = @"IP_ADDRESS")]
    IP_ADDRESS = 9,

    [EnumMember(Value = @"IPV6_ADDRESS")]
    IPV6_ADDRESS = 10,

    [EnumMember(Value = @"OS_TYPE")]
    OS_TYPE = 11,

    [EnumMember(Value = @"DEVICE_ID")]
    DEVICE_ID = 12,

    [EnumMember(Value = @"DEVICE_FUNCTION")]
    DEVICE_FUNCTION = 13,

    [EnumMember(Value = @"DEVICE_NAME")]
    DEVICE_NAME = 14,

    [EnumMember(Value = @"USERNAME")]
    USERNAME = 15,

    [EnumMember(Value = @"USER_PROFILE_NAME")]
    USER_PROFILE_NAME = 16,

    [EnumMember(Value = @"CONNECTED")]
    CONNECTED = 17,

    [EnumMember(Value = @"ONLINE_TIME")]
    ONLINE_TIME = 18,

    [EnumMember(Value = @"OFFLINE_TIME")]
    OFFLINE_TIME = 19,

    [EnumMember(Value = @"VLAN")]
    VLAN = 20,

    [EnumMember(Value = @"CONNECTION_TYPE")]
    CONNECTION_TYPE = 21,

    [EnumMember(Value = @"SSID")]
    SSID = 22,

    [EnumMember(Value = @"PORT")]
    PORT = 23,

    [EnumMember(Value = @"BSSID")]
    BSSID = 24,

    [EnumMember(Value = @"PORT_TYPE_NAME")]
    PORT_TYPE_NAME = 25,

    [EnumMember(Value = @"INTERFACE_NAME")]
    INTERFACE_NAME = 26,

    [EnumMember(Value = @"AUTH")]
    AUTH = 27,

    [EnumMember(Value = @"ENCRYPTION_METHOD")]
    ENCRYPTION_METHOD = 28,

    [EnumMember(Value = @"CHANNEL")]
    CHANNEL = 29,

    [EnumMember(Value = @"CLIENT_HEALTH")]
    CLIENT_HEALTH = 30,

    [EnumMember(Value = @"APPLICATION_HEALTH")]
    APPLICATION_HEALTH = 31,

    [EnumMember(Value = @"NETWORK_HEALTH")]
    NETWORK_HEALTH = 32,

    [EnumMember(Value = @"RADIO_HEALTH")]
    RADIO_HEALTH = 33,

    [EnumMember(Value = @"RSSI")]
    RSSI = 34,

    [EnumMember(Value = @"SNR")]
    SNR = 35,

    [EnumMember(Value = @"RADIO_TYPE")]
    RADIO_TYPE = 36,

    [EnumMember(Value = @"WING_AP")]
    WING_AP = 37,

    [EnumMember(Value = @"VENDOR")]
    VENDOR = 38,

    [EnumMember(Value = @"MOBILITY")]
    MOBILITY = 39,

    [EnumMember(Value = @"CATEGORY")]
    CATEGORY = 40,

    [EnumMember(Value = @"DESCRIPTION")]
    DESCRIPTION = 41,

    [EnumMember(Value = @"DEVICE_MAC_ADDRESS")]
    DEVICE_MAC_ADDRESS = 42,

    [EnumMember(Value = @"ALIAS")]
    ALIAS = 43,

    [EnumMember(Value = @"PRODUCT_TYPE")]
    PRODUCT_TYPE = 44,
}

[GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
public enum XiqClientSortField
{
    [EnumMember(Value = @"AUTH_METHOD")]
    AUTH_METHOD = 0,

    [EnumMember(Value = @"CHANNEL")]
    CHANNEL = 1,

    [EnumMember(Value = @"CONNECTED_VIA")]
    CONNECTED_VIA = 2,

    [EnumMember(Value = @"CONNECTION_TYPE")]
    CONNECTION_TYPE = 3,

    [EnumMember(Value = @"DEVICE_NAME")]
    DEVICE_NAME = 4,

    [EnumMember(Value = @"HOST_NAME")]
    HOST_NAME = 5,

    [EnumMember(Value = @"IPV4")]
    IPV4 = 6,

    [EnumMember(Value = @"IPV6")]
    IPV6 = 7,

    [EnumMember(Value = @"MAC")]
    MAC = 8,

    [EnumMember(Value = @"NAC_DETAILS")]
    NAC_DETAILS = 9,

    [EnumMember(Value = @"NAC_PROFILE")]
    NAC_PROFILE = 10,

    [EnumMember(Value = @"OS_TYPE")]
    OS_TYPE = 11,

    [EnumMember(Value = @"REPORTED_BY")]
    REPORTED_BY = 12,

    [EnumMember(Value = @"START_TIME")]
    START_TIME = 13,

    [EnumMember(Value = @"USER_NAME")]
    USER_NAME = 14,

    [EnumMember(Value = @"USER_PROFILE")]
    USER_PROFILE = 15,

    [EnumMember(Value = @"VLAN")]
    VLAN = 16,
}

[GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
public enum XiqClientView
{
    /// <summary>
    /// Basic client information
    /// </summary>
    [EnumMember(Value = @"BASIC")]
    BASIC = 0,

    /// <summary>
    /// Full client information
    /// </summary>
    [EnumMember(Value = @"FULL")]
    FULL = 1,

    /// <summary>
    /// Client status data only
    /// </summary>
    [EnumMember(Value = @"STATUS")]
    STATUS = 2,

    /// <summary>
    /// Client detailed information
    /// </summary>
    [EnumMember(Value = @"DETAIL")]
    DETAIL = 3,

    /// <summary>
    /// Client location data only
    /// </summary>
    [EnumMember(Value = @"LOCATION")]
    LOCATION = 4,

    /// <summary>
    /// Client metrics data only
    /// </summary>
    [EnumMember(Value = @"METRICS")]
    METRICS = 5,

    /// <summary>
    /// Client IoT data only
    /// </summary>
    [EnumMember(Value = @"IOT")]
    IOT = 6,
}

[GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
public enum XiqCopilotWirelessEventsScoreType
{
    [EnumMember(Value = @"TIME_TO_AUTHENTICATE")]
    TIME_TO_AUTHENTICATE = 0,

    [EnumMember(Value = @"TIME_TO_ASSOCIATE")]
    TIME_TO_ASSOCIATE = 1,

    [EnumMember(Value = @"TIME_TO_DHCP")]
    TIME_TO_DHCP = 2,

    [EnumMember(Value = @"DNS")]
    DNS = 3,

    [EnumMember(Value = @"RETRIES")]
    RETRIES = 4,
}
