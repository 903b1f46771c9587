/*
 * Provides small internal helpers. They format a MAC address as colon-separated hex, map
 * case-insensitive action and mode strings to enums (with a default for null), and store or read
 * class instances as JSON strings in a distributed cache.
 */
using Microsoft.Extensions.Caching.Distributed;
using Dratavo.DorriRo.ExternalIncident.Model;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.Json;

namespace Dratavo.DorriRo.ExternalIncident.Implementation;

internal static class Extensions
{
    public static string? ToFormattedString(this PhysicalAddress macAddress)
    {
        ArgumentNullException.ThrowIfNull(macAddress, nameof(macAddress));

        byte[] bytes = macAddress.GetAddressBytes();

        // An empty address yields null, which also keeps the last-byte index below from reading
        // bytes[-1].
        if (bytes is { Length: 0 })
            return null;

        // For 6 bytes the capacity is 6*2+6 = 18, one more than the 17 characters produced.
        var sb = new StringBuilder(bytes.Length * 2 + bytes.Length); // *2 due to X2 and +N due to separator
        // Stops before the last byte so that no trailing separator is written. For example, bytes
        // {0x0A, 0xFF} give "0A:FF".
        for (int i = 0; i < bytes.Length - 1; i++)
        {
            sb = sb.Append(bytes[i].ToString("X2", System.Globalization.CultureInfo.InvariantCulture));
            sb = sb.Append(':');
        }

        sb = sb.Append(bytes[bytes.Length - 1].ToString("X2", System.Globalization.CultureInfo.InvariantCulture));

        return sb.ToString();
    }

    /// <summary>
    /// Matching ignores case, so "CHAT" and "chat" both give CHAT. A null action defaults to
    /// OPEN_DRATAVO_DORRIRO_SESSION, while an empty or unknown string throws ArgumentException.
    /// </summary>
    public static WorkbenchActionType ToWorkbenchActionType(this string action) => action?.ToLowerInvariant() switch
    {
        "remote_control_device" => WorkbenchActionType.REMOTE_CONTROL_DEVICE,
        "chat" => WorkbenchActionType.CHAT,
        "open_dratavo_dorriro_session" => WorkbenchActionType.OPEN_DRATAVO_DORRIRO_SESSION,
        "preview" => WorkbenchActionType.PREVIEW,
        "open_device_details" => WorkbenchActionType.OPEN_DEVICE_DETAILS,
        null => WorkbenchActionType.OPEN_DRATAVO_DORRIRO_SESSION,
        _ => throw new ArgumentException("Invalid action. Valid types: REMOTE_CONTROL_DEVICE, CHAT, OPEN_DRATAVO_DORRIRO_SESSION, PREVIEW, OPEN_DEVICE_DETAILS"),
    };

    /// <summary>
    /// A null mode means FULL. "Add_Only" maps to ADD_ONLY after lowering, and anything else
    /// throws.
    /// </summary>
    public static ReconcileMode ToReconcileMode(this string mode) => mode?.ToLowerInvariant() switch
    {
        "full" => ReconcileMode.FULL,
        "add_only" => ReconcileMode.ADD_ONLY,
        null => ReconcileMode.FULL,
        _ => throw new ArgumentException("Invalid mode. Valid types: FULL, ADD_ONLY"),
    };

    /// <summary>
    /// A missing key returns null. The stored text is parsed with default System.Text.Json options,
    /// which matches how SetClassAsync writes it.
    /// </summary>
    public static async Task<T?> GetClassAsync<T>(this IDistributedCache distributedCache, string key) where T : class
    {
        var cachedValue = await distributedCache.GetStringAsync(key);
        return cachedValue != null ? JsonSerializer.Deserialize<T>(cachedValue) : null;
    }

    public static async Task SetClassAsync<T>(this IDistributedCache distributedCache, string key, T value, DistributedCacheEntryOptions options) where T : class
        => await distributedCache.SetStringAsync(key, JsonSerializer.Serialize(value), options);
}
