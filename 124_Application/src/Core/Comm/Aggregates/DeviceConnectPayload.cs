/*
 * JSON shape of a device-connect message: build number, token, offset and start time, a
 * device-info flag and a nested device-info record, each mapped to a camelCase name.
 */
using System.Text.Json.Serialization;

namespace Application.Core.Comm.Aggregates;

public record DeviceConnectPayload
{
    public record DeviceInfo
    {
        /// <summary>
        /// Because these properties are required, object initializers and System.Text.Json
        /// deserialization must both supply them, so the empty-string initializers are always
        /// replaced.
        /// </summary>
        [JsonPropertyName("deviceId")] 
        public required string DeviceId { get; set; } = "";

        [JsonPropertyName("model")]
        public required string Model { get; set; } = "";

        [JsonPropertyName("manufacturer")] 
        public required string Manufacturer { get; set; } = "";
        
        [JsonPropertyName("carrier")]
        public required string Carrier { get; set; } = "";
        
        [JsonPropertyName("internalStorage")]
        public required long InternalStorage { get; set; }
        
        [JsonPropertyName("systemStorage")]
        public required long SystemStorage { get; set; }
        
        [JsonPropertyName("osVersion")]
        public required string OsVersion { get; set; } = "";
        
        [JsonPropertyName("batterySize")]
        public required int BatterySize { get; set; }
    };
    
    [JsonPropertyName("build")]
    public required int Build { get; set; }
    
    [JsonPropertyName("token")]
    public required string Token { get; set; }
    
    /// <summary>
    /// Init-only, so the nested record can be set only while the object is built, unlike the other
    /// settable properties.
    /// </summary>
    [JsonPropertyName("deviceInfo")]
    public required DeviceInfo DeviceInfoData { get; init; }
    
    [JsonPropertyName("offset")]
    public required int Offset { get; set; }
    
    [JsonPropertyName("timeStart")]
    public required long TimeStart { get; set; }
    
    [JsonPropertyName("hasDevInfo")]
    public required bool HasDevInfo { get; set; }

    /// <summary>
    /// Being required, OsId must also be supplied on construction or in the JSON, which replaces
    /// the initial value of 2.
    /// </summary>
    [JsonPropertyName("osId")]
    public required int OsId { get; set; } = 2;
}
