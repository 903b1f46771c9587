/*
 * Base result for API operations, where success simply means there is no error code. The default
 * ErrorCode is string.Empty, so a new result counts as a success, and null or whitespace codes
 * count the same way.
 */
namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;

using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Serialization;


/// <summary>
/// Base result type for all LocationServer Api operations.
/// </summary>
public record LocationServiceResult
{
    public string? ErrorCode { get; init; } = string.Empty;

    [JsonIgnore]
    public bool Success => string.IsNullOrWhiteSpace(ErrorCode);

    public IDictionary<string, string> ErrorData { get; init; } = new Dictionary<string, string>();

    public static LocationServiceResult CreateSuccess() => new();

    public static LocationServiceResult CreateError(string errorCode, Dictionary<string, string> errorData) =>
        new() { ErrorCode = errorCode, ErrorData = errorData };

    /// <summary>
    /// Replaces the record's generated member list, so ToString yields for example
    /// "LocationServiceResult { Success:False, ErrorCode:E1, ErrorData:[k:v] }".
    /// </summary>
    protected virtual bool PrintMembers(StringBuilder builder)
    {
        builder.Append($"{nameof(Success)}:{Success}, ");
        builder.Append($"{nameof(ErrorCode)}:{ErrorCode}, ");
        builder.Append("ErrorData:[");
        builder.AppendJoin(", ", ErrorData.Select(d => d.Key + ":" + d.Value));
        builder.Append(']');
        return true;
    }
}
