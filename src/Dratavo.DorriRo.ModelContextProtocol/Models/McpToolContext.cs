using Newtonsoft.Json.Linq;

namespace Dratavo.DorriRo.ModelContextProtocol.Models;

/// <summary>
/// The arguments of a tool call by name, as the JSON-RPC params carry them, read as the types the
/// tool needs.
/// </summary>
public class McpToolContext : Dictionary<string, object>
{
    public McpToolContext(IDictionary<string, object> parameters)
        : base(parameters)
    {
    }

    /// <summary>
    /// Gets the argument as <typeparamref name="T"/>; throws if it is absent or cannot be read as one.
    /// </summary>
    public T Get<T>(string key)
    {
        if (!TryGetValue(key, out var value) || value is null)
        {
            throw new ArgumentException($"Missing required argument '{key}'.", key);
        }

        return Convert<T>(value);
    }

    /// <summary>
    /// Gets the argument as <typeparamref name="T"/>; false if it is absent or cannot be read as one.
    /// </summary>
    public bool TryGet<T>(string key, out T value)
    {
        value = default;

        if (!TryGetValue(key, out var raw) || raw is null)
        {
            return false;
        }

        try
        {
            value = Convert<T>(raw);
            return true;
        }
        catch (Exception ex) when (ex is FormatException or InvalidCastException or ArgumentException or Newtonsoft.Json.JsonException)
        {
            return false;
        }
    }

    /// <summary>
    /// Gets the argument as a bool, or null if it is absent or not a bool.
    /// </summary>
    public bool? TryGetBool(string key) => TryGet<bool>(key, out var value) ? value : null;

    private static T Convert<T>(object value) => value is T typed ? typed : JToken.FromObject(value).ToObject<T>();
}
