/*
 * Wraps a raw JSON payload string and parses it once in the constructor, keeping the original text
 * so it can be returned byte-for-byte until a property is replaced. Subclasses supply the inner
 * object and the device id, and IsValid requires a successful parse plus both of them.
 * ReplacePosition and AddFloorData write into the inner object through ReplaceValue, which marks
 * the payload as changed, so ToJsonString then serializes the modified tree instead of the stored
 * text. The static helpers read string properties, nested objects and type markers, which
 * subclasses can use to locate their inner object.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LocationService.Framework.Core;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;

namespace Dratavo.DorriRo.LocationService.Integration.AgentService.FindDevice;

internal abstract class BaseFindDevicePayload
{
    /// <summary>
    /// Set only when ReplaceValue actually changes something; it decides whether ToJsonString
    /// returns the stored text or re-serializes RootNode.
    /// </summary>
    private bool _replaced;
    private readonly string _payload;

    internal const string PositionPropertyName = "loc";
    internal const string TypePropertyName = "typ";
    internal const string FloorIdProperty = "flId";

    protected abstract JsonObject? InnerObject { get; }
    public abstract string McDeviceId { get; }
    protected ILogger Logger { get; }
    protected JsonNode? RootNode { get; }

    [MemberNotNullWhen(true, nameof(RootNode))]
    [MemberNotNullWhen(true, nameof(InnerObject))]
    public bool IsValid => RootNode != null && InnerObject != null && !string.IsNullOrEmpty(McDeviceId);

    /// <summary>
    /// A parse failure is logged rather than thrown, which leaves RootNode null and IsValid false,
    /// while the raw text is still kept for ToJsonString.
    /// </summary>
    protected BaseFindDevicePayload(string payload, ILogger logger)
    {
        _payload = payload;
        Logger = logger;

        try
        {
            RootNode = JsonNode.Parse(payload);
        }
        catch (Exception exception)
        {
            logger.LogWarning(exception, "Payload must be a valid JSON");
        }
    }

    public virtual string ToJsonString()
    {
        // An unchanged payload is returned as the exact input text, even when it failed to parse.
        if (!_replaced)
        {
            return _payload;
        }

        if (!IsValid)
        {
            throw new InvalidOperationException("Can't serialize invalid payload");
        }

        return RootNode.ToJsonString();
    }

    public void ReplacePosition(IndoorPosition? position)
    {
        if (position == null)
        {
            return;
        }

        // Invariant culture keeps a dot as the decimal separator, so the comma stays an
        // unambiguous delimiter; latitude 1.5 and longitude 2.25 give "1.5,2.25".
        ReplaceValue(PositionPropertyName, string.Create(CultureInfo.InvariantCulture, $"{position.Latitude},{position.Longitude}"));
        Logger.LogDebug("Replaced device position for {McDeviceId}", McDeviceId);
    }

    public virtual void AddFloorData(FloorWithTransformation? floor)
    {
        if (floor != null)
        {
            ReplaceValue(FloorIdProperty, floor.Id);
        }
    }

    /// <summary>
    /// Returns false without marking the payload changed when the existing value already equals the
    /// new one; the existing value must be readable as T for the comparison.
    /// </summary>
    protected bool ReplaceValue<T>(string propertyName, T propertyValue)
    {
        if (!IsValid)
        {
            throw new InvalidOperationException("Can't replace position for invalid payload");
        }

        if (InnerObject.TryGetPropertyValue(propertyName, out var element) && element != null)
        {
            if (element.GetValue<T>() is { } current && current.Equals(propertyValue))
            {
                return false;
            }

            element.ReplaceWith(propertyValue);
        }
        else
        {
            // A missing or null property is set through the indexer, so a property present as JSON
            // null is overwritten.
            InnerObject[propertyName] = JsonValue.Create(propertyValue);
        }

        _replaced = true;
        return true;
    }

    /// <summary>
    /// True only for a present property of JSON string kind; numbers, nulls, objects and missing
    /// properties all give false.
    /// </summary>
    protected static bool HasValue(JsonObject node, string propertyName, [NotNullWhen(true)] out string? value)
    {
        if (node.TryGetPropertyValue(propertyName, out var result) && result != null && result.GetValueKind() == System.Text.Json.JsonValueKind.String)
        {
            value = result.GetValue<string>();
            return true;
        }

        value = null;
        return false;
    }

    /// <summary>
    /// An array is searched element by element, with nested arrays included, and the first object
    /// found with nodeName as an object property wins; for example [{"a":1},{"x":{}}] with "x"
    /// returns the second element's "x".
    /// </summary>
    protected static bool HasInnerObject(JsonNode? node, string nodeName, [NotNullWhen(true)] out JsonObject? innerObject)
    {
        if (node is JsonObject obj)
        {
            return HasInnerObject(obj, nodeName, out innerObject);
        }

        if (node is JsonArray array)
        {
            foreach (var child in array.AsArray())
            {
                if (child != null && HasInnerObject(child, nodeName, out innerObject!))
                {
                    return true;
                }
            }
        }

        innerObject = null;
        return false;
    }

    private static bool HasInnerObject(JsonObject node, string nodeName, [NotNullWhen(true)] out JsonObject? innerObject)
    {
        if (node.TryGetPropertyValue(nodeName, out var result) && result != null && result.GetValueKind() == System.Text.Json.JsonValueKind.Object)
        {
            innerObject = result.AsObject();
            return true;
        }

        innerObject = null;
        return false;
    }

    protected static bool IsCorrectType(JsonObject node, string expectedType)
    {
        return IsCorrectValue(node, TypePropertyName, expectedType);
    }

    protected static bool IsCorrectValue(JsonObject node, string propertyName, string expectedValue)
    {
        // Uses an ordinal comparison; a missing or JSON-null property never matches a non-null
        // expected value.
        return node.TryGetPropertyValue(propertyName, out var value) && string.Equals(value?.GetValue<string>(), expectedValue, StringComparison.Ordinal);
    }
}
