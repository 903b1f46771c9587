/*
 * Shape of one JSON log record: a UTC date, identifying and context fields, the level, the message
 * and any extra data.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Ida.Server.Logging;

[Serializable]
internal sealed class InternalLogInfo {
    // dates in log files should be UTC
    public DateTime Date;
    public string? Cid;
    public string? App;
    public string? Ctx;
    public string? Type;
    /// <summary>
    /// Level is serialized as a camel-cased name, so LogLevel.Warning becomes "warning".
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))] 
    public LogLevel Level;
    public string? Tenant;
    public string? User;
    public string? Msg;
    public object? Data;
}
