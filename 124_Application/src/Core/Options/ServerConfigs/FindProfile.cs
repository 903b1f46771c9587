using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Configuration;

namespace Application.Core.Options.ServerConfigs;

/// <summary>
/// Bound from the "profFD" section, where the profile list is held as a JSON string, not as a
/// configuration array.
/// </summary>
public record FindProfiles
{
    /// <summary>
    /// Configuration Root key for subsection
    /// </summary>
    public const string NAME = "profFD";
    
    /// <summary>
    /// JsonIgnore keeps the raw string out of serialized output, which exposes only the parsed
    /// Profiles.
    /// </summary>
    [ConfigurationKeyName("profiles")]
    [JsonIgnore]
    public string ProfilesStr { get; init; } = "[]";

    /// <summary>
    /// A fresh array is parsed on each access, so changes made to its elements are not kept.
    /// Malformed JSON throws JsonException; "null" gives an empty array.
    /// </summary>
    public FindProfile[] Profiles => JsonSerializer.Deserialize<FindProfile[]>(ProfilesStr) ??
                                     [];
}

/// <summary>
/// Configures or represent server config for Find My Device Notification
/// When we check Home Location? Options:
/// -> No Configuration
/// -> Any of Out Of Contact time is set
/// -> Battery Config and DisconnectionConfig are null
/// - Time Unit in Seconds
/// </summary>
public record FindProfile
{
    /// <summary>
    /// - OOC stands for Out Of Contact
    /// - PSS stands for POSITIVE SMALLEST SCALAR <see cref="FindConfig.LocSc"/>
    /// </summary>
    [JsonPropertyName("atRiskOutOfContact")]
    public int AtRiskOutOfContact { get; set; }
    
    /// <summary>
    ///  - If value is Under or equal to 0 - Do Nothing.
    ///  - PSS stands for POSITIVE SMALLEST SCALAR <see cref="FindConfig.LocSc"/>
    ///  - Otherwise check if home location is not false and request notification based on HomeOutOfContact
    /// </summary>
    [JsonPropertyName("homeMsgConfig")]
    public int HomeMsgConfig { get; set; }

    /// <summary>
    ///  - If value is Under or equal to 0 - Do Nothing. Setup 900 for About 15 min
    ///  - PSS stands for POSITIVE SMALLEST SCALAR <see cref="FindConfig.LocSc"/>
    ///  - Otherwise check if home location is not false and request notification based on HomeOutOfContact
    /// </summary>
    [JsonPropertyName("atRiskDisconConfig")]
    public int AtRiskDisconnectionConfig { get; set; }

    /// <summary>
    /// - If value is Under or equal to 0 - Do Nothing
    /// - Setup 1200 for About 20 min
    /// - PSS stands for POSITIVE SMALLEST SCALAR <see cref="FindConfig.LocSc"/>
    /// - Otherwise Timer set. Low Battery notification request with parameters from
    ///   <see cref="FindConfig.BatteryNotification"/>. Typically used for Lost or Missing profiles
    /// </summary> 
    [JsonPropertyName("battMsgConfig")]
    public int BattMsgConfig { get; set; }

    /// <summary>
    /// - Check for Location if value is below or Equal to 3600 - Check Home Location
    /// - Otherwise check Device for location poll
    /// - PSS stands for POSITIVE SMALLEST SCALAR <see cref="FindConfig.LocSc"/>
    /// - Otherwise start a timer. At the end of the timer look may change into detection of
    /// </summary>
    [JsonPropertyName("lostOutOfContact")]
    public int LostOutOfContact { get; set; }

    /// <summary>
    /// Lost or Missing Disconnected notification
    /// </summary>
    [JsonPropertyName("lostDisconConfig")]
    public int LostDisconnectionConfig { get; set; }

    /// <summary>
    /// Sets notification threshold level
    /// </summary>
    [JsonPropertyName("battLvlLow")]
    public int BattLvlLow { get; set; }

    /// <summary>
    /// Option to disable/enable check home location. 
    /// </summary>
    [JsonPropertyName("homeLoc")]
    public bool CheckHomeLocation { get; set; }
}
