/*
 * Defines the JSON shape of live-view messages and of their nested configuration and device
 * records. LiveViewMessage is one flat envelope with many optional members, and FromJson and
 * ToJson both go through a single shared options instance, so reading and writing agree on naming
 * and omission rules. Members without an explicit JsonPropertyName take camelCase names, and
 * members holding their default value are left out when writing. Members typed object are written
 * from whatever value they hold and come back as raw JSON elements when read. LvConfigMessage and
 * DeviceInfo are reached through LiveViewMessage, and DefaultConfig wraps an LvConfigMessage on
 * its own.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Landanix.Contracts;

public class LiveViewMessage
{
    [JsonPropertyName("typ")]
    public string Type { get; set; }

    /// <summary>
    /// Mode, Status, State, Style and Time have no explicit name, so the camelCase policy writes
    /// them as mode, status, state, style and time; reading is case-sensitive by default, so
    /// incoming JSON must use exactly those spellings.
    /// </summary>
    public string Mode { get; set; }
    public string Status { get; set; }
    public string State { get; set; }

    /// <summary>
    /// A plain int, so a ViewId of 0 is omitted on write and reads back as 0 when absent; contrast
    /// MCId below.
    /// </summary>
    [JsonPropertyName("vId")]
    public int ViewId { get; set; }

    /// <summary>
    /// Nullable, so only null counts as default: an MCId of 0 is still written, while null is
    /// dropped.
    /// </summary>
    [JsonPropertyName("MCId")]
    public int? MCId { get; set; }

    [JsonPropertyName("osId")]
    public int PlatformId { get; set; }

    [JsonPropertyName("vVer")]
    public int ViewVersion { get; set; }

    [JsonPropertyName("isSession")]
    public bool IsSession { get; set; }

    [JsonPropertyName("vName")]
    public string ViewName { get; set; }

    [JsonPropertyName("filter")]
    public object Filter { get; set; }

    [JsonPropertyName("targetType")]
    public int? TargetType { get; set; }

    public string Style { get; set; }

    /// <summary>
    /// JsonIgnoreCondition.Never overrides the default-skipping option, so sId is always written,
    /// even when SessionId is 0.
    /// </summary>
    [JsonPropertyName("sId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public int SessionId { get; set; }

    [JsonPropertyName("ver")]
    public int? XtSchemaVer { get; set; }

    [JsonPropertyName("savId")]
    public int SavedSessionId { get; set; }

    [JsonPropertyName("sName")]
    public string SessionName { get; set; }

    [JsonPropertyName("dId")]
    public string DeviceId { get; set; }

    [JsonPropertyName("dIds")]
    public string[] DeviceIds { get; set; }

    public int Time { get; set; }

    [JsonPropertyName("vLst")]
    public object ViewList { get; set; }

    [JsonPropertyName("sysVLst")]
    public object SystemViewList { get; set; }

    [JsonPropertyName("savLst")]
    public object SavedList { get; set; }

    [JsonPropertyName("tLst")]
    public object TopicList { get; set; }

    [JsonPropertyName("fSumIdx")]
    public int FlagSumIdx { get; set; }

    [JsonPropertyName("tSet")]
    public object TopicSet { get; set; }

    [JsonPropertyName("devLst")]
    public object DeviceList { get; set; }

    /// <summary>
    /// Unlike the int in GetConnectedDeviceCountResponse, this count is an untyped object, written
    /// from its runtime value and read back as a JSON element.
    /// </summary>
    [JsonPropertyName("cnt")]
    public object DeviceCount { get; set; }

    [JsonPropertyName("grps")]
    public object DeviceGroups { get; set; }

    [JsonPropertyName("mfgs")]
    public object Manufacturers { get; set; }

    [JsonPropertyName("bldLst")]
    public object Locations { get; set; }

    [JsonPropertyName("MCLst")]
    public object MCList { get; set; }

    [JsonPropertyName("bLst")]
    public object BundleList { get; set; }

    [JsonPropertyName("profileId")]
    public int? ProfileId { get; set; }

    [JsonPropertyName("profileName")]
    public string ProfileName { get; set; }

    /// <summary>
    /// Nullable booleans keep false on the wire and drop only null, whereas plain bool members such
    /// as IsSession and IsEnabled are omitted when false.
    /// </summary>
    [JsonPropertyName("apPasswordExists")]
    public bool? ApPasswordExists { get; set; }

    [JsonPropertyName("fdPassword")]
    public string FdPassword { get; set; }

    [JsonPropertyName("fdLogoff")]
    public int? FdLogoff { get; set; }

    [JsonPropertyName("fdHuntAllowed")]
    public bool? FdHuntAllowed { get; set; }

    [JsonPropertyName("fdSearchAllowed")]
    public bool? FdSearchAllowed { get; set; }

    [JsonPropertyName("fdFilter")]
    public object FdFilter { get; set; }

    [JsonPropertyName("fdAttributes")]
    public object FdAttributes { get; set; }

    [JsonPropertyName("mcConnectionId")]
    public int? McConnectionId { get; set; }

    [JsonPropertyName("isEnabled")]
    public bool IsEnabled { get; set; }

    [JsonPropertyName("bId")]
    public int? BId { get; set; }

    [JsonPropertyName("bName")]
    public string BName { get; set; }

    [JsonPropertyName("bVer")]
    public int BVer { get; set; }

    [JsonPropertyName("osLst")]
    public object PlatformList { get; set; }

    [JsonPropertyName("cfgLst")]
    public object ConfigList { get; set; }

    [JsonPropertyName("leg")]
    public object LegendInfo { get; set; }

    [JsonPropertyName("fLst")]
    public object FlagInfo { get; set; }

    [JsonPropertyName("fSumLst")]
    public object FlagSummaryList { get; set; }

    /// <summary>
    /// Take and Skip are plain ints, so a value of 0 is not written and a reader that does not see
    /// them gets 0.
    /// </summary>
    [JsonPropertyName("take")]
    public int Take { get; set; }

    [JsonPropertyName("skip")]
    public int Skip { get; set; }

    [JsonPropertyName("sort")]
    public string Sort { get; set; }

    [JsonPropertyName("wind")]
    public int Wind { get; set; }

    [JsonPropertyName("sig")]
    public string AppSignature { get; set; }

    [JsonPropertyName("app")]
    public string AppBytes { get; set; }

    [JsonPropertyName("vTyp")]
    public int ViewType { get; set; }

    [JsonPropertyName("isDynamic")]
    public bool? IsDynamic { get; set; }

    [JsonPropertyName("scmLst")]
    public List<object> SchemaList { get; set; }

    /// <summary>
    /// Refers to the DeviceInfo class declared below, not the object-typed DeviceInfo property, so
    /// entries read back as DeviceInfo instances with dId and dName.
    /// </summary>
    [JsonPropertyName("deviceInfoLst")]
    public List<DeviceInfo> DeviceInfoList { get; set; }

    /// <summary>
    /// The nested LvConfigMessage is written with these same options, so its Wind is dropped when 0
    /// and its tLst when null.
    /// </summary>
    [JsonPropertyName("bundleConfig")]
    public LvConfigMessage BundleConfig { get; set; }

    [JsonPropertyName("devInfo")]
    public object DeviceInfo { get; set; }


    [JsonPropertyName("agentConfig")]
    public object AgentConfig { get; set; }

    [JsonPropertyName("profileConfig")]
    public object ProfileConfig { get; set; }

    [JsonPropertyName("iconCfg")]
    public string IconConfig { get; set; }

    [JsonPropertyName("defDisp")]
    public int? DefaultView { get; set; }

    [JsonPropertyName("snap2Road")]
    public int? SnapToRoad { get; set; }

    [JsonPropertyName("idleTime")]
    public int? InactivityTimeout { get; set; }

    [JsonPropertyName("offDevs")]
    public int? OfflineDevices { get; set; }

    [JsonPropertyName("errCod")]
    public int? ErrorCode { get; set; }

    [JsonPropertyName("errSvrTyp")]
    public string ErrorServerType { get; set; }

    [JsonPropertyName("errSvrId")]
    public string ErrorServerId { get; set; }

    [JsonPropertyName("twrId")]
    public int? TowerId { get; set; }

    [JsonPropertyName("twrInfo")]
    public object TowerInfo { get; set; }

    [JsonPropertyName("spdTst")]
    public object SpdTst { get; set; }

    [JsonPropertyName("histData")]
    public object HistData { get; set; }

    [JsonPropertyName("startDate")]
    public string StartDate { get; set; }
    [JsonPropertyName("endDate")]
    public string EndDate { get; set; }

    /// <summary>
    /// Throws JsonException on malformed input; the JSON literal null yields a null result rather
    /// than an empty message.
    /// </summary>
    public static LiveViewMessage FromJson(string json) => JsonSerializer.Deserialize<LiveViewMessage>(json, SerializerOptions);

    /// <summary>
    /// Built once and shared by FromJson, ToJson and, being protected, any derived class.
    /// </summary>
    [JsonIgnore]
    protected static JsonSerializerOptions SerializerOptions { get; } = new JsonSerializerOptions
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault,
        IncludeFields = true,
    };

    /// <summary>
    /// The generic type is inferred as LiveViewMessage, so only its members are written even for an
    /// instance of a derived class.
    /// </summary>
    public string ToJson() => JsonSerializer.Serialize(this, SerializerOptions);
}


/// <summary>
/// Topic list and wind value as carried in the bundleConfig member of LiveViewMessage and inside
/// DefaultConfig.
/// </summary>
public class LvConfigMessage
{
    [JsonPropertyName("tLst")]
    public object TopicList { get; set; }

    [JsonPropertyName("wind")]
    public int Wind { get; set; }
}

public class DefaultConfig
{
    [JsonPropertyName("defaultConfig")]
    public LvConfigMessage Config { get; set; }
}

/// <summary>
/// Device id and name pair listed in the deviceInfoLst member of LiveViewMessage.
/// </summary>
public class DeviceInfo
{
    [JsonPropertyName("dId")]
    public string DId { get; set; }

    [JsonPropertyName("dName")]
    public string DName { get; set; }
}
