using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts;
using Application.Features.LiveView.Contracts.Outgoing;
using Application.Features.LiveView.Errors;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Application.Features.LiveView.Monitors.CustomMonitors;

/// <summary>
/// Reads one value from a JSON file at the topic's path, selecting it with the topic's key as a
/// JSONPath expression.
/// </summary>
public sealed class JsonMonitor(ILogger<JsonMonitor> logger)
    : IPeriodicMonitor
{
    private TopicIdentifier _topic;
    
    public void Initialize(TopicIdentifier topic)
    {
        _topic = topic;
    }

    public async Task<LiveViewResult> Monitor()
    {
        var path = _topic.Path;
        if (string.IsNullOrWhiteSpace(path))
        {
            logger.LogError("Invalid json path specified: {Path}", path);
            return new LiveViewResult(LiveViewErrors.JsonReadFailed);
        }

        if (Path.Exists(path) == false)
        {
            logger.LogError("Specified path {Path} does not exist!", path);
            return new LiveViewResult(LiveViewErrors.JsonReadFailed);
        }

        JObject contents;
        try
        {
            // Only parse errors are caught; an I/O failure after the existence check propagates to
            // the caller.
            string data = await File.ReadAllTextAsync(path);
            contents = JObject.Parse(data);
        }
        catch (JsonReaderException)
        {
            return new LiveViewResult(LiveViewErrors.JsonParseFailed);
        }

        JToken? key;
        try
        {
            // SelectToken throws a JsonException when the path matches more than one token or is
            // malformed; both are reported as a wrong field.
            key = contents.SelectToken(_topic.Key);
        }
        catch (JsonException ex)
        {
            logger.LogError(ex, "Invalid JSONPath key: {Key}", _topic.Key);
            return new LiveViewResult(LiveViewErrors.ErrorFieldTypeMissingOrWrong);
        }

        if (key is null)
        {
            return new LiveViewResult(LiveViewErrors.ErrorFieldTypeMissingOrWrong);
        }

        var fallback = new LiveViewResult(LiveViewErrors.JsonParseFailed); 
        // Integers and strings must match the declared type exactly, and floats are rounded to the
        // declared precision; other token types, such as objects, arrays or booleans, fall back to
        // a parse failure.
        LiveViewResult result;
        try
        {
            result = key.Type switch {
            JTokenType.Integer => _topic.DataType switch {
                    DataTypeKind.Integer => new LiveViewResult(key.Value<int>()),
                    _ => new LiveViewResult(LiveViewErrors.DataTypeMismatch) },
            JTokenType.Float => new LiveViewResult((float)Math.Round(
                key.Value<float>(), 
                _topic.DataType.GetPrecision())),
            JTokenType.String => _topic.DataType switch {
                    DataTypeKind.String => new LiveViewResult(key.ToString()),
                    _ => new LiveViewResult(LiveViewErrors.DataTypeMismatch) },
            _ => fallback
        };
        }
        catch (OverflowException)
        {
            // An integer outside the 32-bit range cannot be held by the declared Integer type.
            return new LiveViewResult(LiveViewErrors.DataTypeMismatch);
        }
        return result;
    }

    public Task Flush()
    {
        return Task.CompletedTask;
    }
}
