/*
 * Builds the legacy profile payload for a device from a set of typed configuration documents.
 * GetLegacyConfig splits the "prof" array into a profile name, agent settings and watchlist
 * entries. It then appends the entries of any "landanixCfg", "cookCfg" and "mellerex" documents to
 * the agent settings, in that order. The agent list is turned into typed JSON values and the
 * enabled watchlist entries into integers. One merged GUID serves as the returned profile id and
 * as both UID fields.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

using Ida.Server.Services;

namespace Ida.Server.Common;

/// <summary>
/// Provides logic to convert configurations between legacy and new formats.
/// </summary>
/// <remarks>
/// Responsible for:
/// <list type="number">
/// <item><term>Transforming legacy configurations to new DcS configurations.</term></item>
/// </list>
/// </remarks>
internal static class LegacyDeviceConfigConverter
{
    /// <summary>
    /// Keys whose values pass through as strings; the Mellerex entry matches only after
    /// ToAgentCfgObject turns the key's dots into underscores.
    /// </summary>
    private static readonly string[] stringArray = [
        "publicServerAddress",
        "Mellerex_Hosts"
        ];
    private static readonly string[] floatArray = [
        "cookedMsgSendTime",
        ];

    private static readonly string[] boolArray = [
        "uploadCellular",
        "uploadRoaming"
        ];

    /// <summary>
    /// Resolved once from the application service container when the class is first used, so the
    /// container must be built before any conversion runs.
    /// </summary>
    private static readonly ILogger Tracer = Utils.Container.ApplicationServices.GetRequiredService<ILogger>();

    /// <summary>
    /// Converts legacy configurations to a new format .
    /// </summary>
    /// <remarks>
    /// This method takes the legacy configuration details and returns a tuple containing a GUID string containing the configurationIds
    /// and an object representing the transformed configuration.
    /// It is tailored to handle the conversion needs for the DcS to enhance compatibility with the old format.
    /// </remarks>
    public static (string profileId, object config) GetLegacyConfig(IReadOnlyList<Guid> configurationIds, IDictionary<string, DeviceConfig> configsByType)
    {
        var clientGuid = GuidHelper.Merge(configurationIds).ToString();

        // Without a profile document there is nothing to convert, and the caller receives a
        // default tuple whose profile id and config are both null.
        if (!configsByType.ContainsKey("prof"))
        {
            return default;
        }

        var (profileName, applicationCfg, watchlistCfg) = ApplicationCfgFromProfileElement(configsByType["prof"].Payload.RootElement);

        // Extra settings are appended after the profile's agent entries. JsonObject rejects
        // duplicate keys, so a key that appears in two of these sources makes ToAgentCfgObject
        // throw.
        if (configsByType.TryGetValue("landanixCfg", out var landanixCfg))
        {
            MergeConfigArrayToArray(landanixCfg.Payload.RootElement, applicationCfg);
        }
        if (configsByType.TryGetValue("cookCfg", out var cookCfg))
        {
            MergeConfigArrayToArray(cookCfg.Payload.RootElement, applicationCfg);
        }
        if (configsByType.TryGetValue("mellerex", out var mellerexCfg))
        {
            MergeConfigArrayToArray(mellerexCfg.Payload.RootElement, applicationCfg);
        }

        // appExceptions carries the sysBILst payload as is, or null when that document is missing.
        var payload = new Dictionary<string, object>()
        {
            ["ProfileUID"] = clientGuid,
            ["AppExceptionsUID"] = clientGuid,
            ["ProfileName"] = profileName,
            ["agentConfiguration"] = ToAgentCfgObject(applicationCfg),
            ["watchlist"] = ToWatchlistObject(watchlistCfg),
            ["appExceptions"] = configsByType.TryGetValue("sysBILst", out var sysBILst) ? sysBILst.Payload : null
        };
        return (clientGuid, payload);
    }

    private static JsonObject ToAgentCfgObject(JsonArray kvArray)
    {
        var payload = new JsonObject();

        foreach (var property in kvArray)
        {
            // Entries lacking a name or a value are skipped rather than failing the conversion.
            var key = property["name"]?.GetValue<string>();
            var value = property["value"]?.GetValue<string>();

            if (key == null || value == null)
            {
                continue;
            }

            // Dotted Mellerex keys are normalised, for example "Mellerex.Hosts" becomes
            // "Mellerex_Hosts", which then matches stringArray.
            if (key.Contains("Mellerex"))
            {
                key = key.Replace('.', '_');
            }

            // ssRanges is dropped from the agent configuration entirely.
            if (key == "ssRanges")
            {
                continue;
            }

            object typedValue;

            // The value is read as a date-time and reduced to seconds since midnight, as a double:
            // "02:30:00" gives 2·3600 + 30·60 = 9000.
            if (key == "cookedMsgSendTime")
            {
                //get seconds from date
                typedValue = DateTime.Parse(value).TimeOfDay.TotalSeconds;
            }
            else if (stringArray.Contains(key))
            {
                typedValue = value;
            }
            else if (floatArray.Contains(key))
            {
                typedValue = float.Parse(value);
            }
            else if (boolArray.Contains(key))
            {
                typedValue = bool.Parse(value);
            }
            else
            {
                // Any key not listed above must hold an integer: "5" becomes 5, while "true" under
                // an unlisted key throws FormatException here, before the logging try block.
                typedValue = int.Parse(value);
            }


            // JsonObject.Add throws ArgumentException when the key already exists; the error is
            // logged and rethrown, which aborts the whole conversion.
            try
            {
                payload.Add(key, JsonValue.Create(typedValue));
            }
            catch (Exception)
            {
                Tracer.LogError("LegacyDeviceConfigConverter:ToAgentCfgObject: something went wrong");
                throw;
            }
        }
        return payload;
    }

    private static JsonObject ToWatchlistObject(JsonArray watchlistArray)
    {
        var payload = new JsonObject();
        foreach (var property in watchlistArray)
        {
            var key = property["name"]?.GetValue<string>();
            var value = property["value"]?.GetValue<string>();
            // A missing isEnabled counts as disabled, so only explicitly enabled entries reach the
            // watchlist, each value parsed as an integer.
            var isEnabled = property["isEnabled"]?.GetValue<bool>() ?? false;

            if (!isEnabled || key == null || value == null)
            {
                continue;
            }
            try
            {
                payload.Add(key, int.Parse(value));
            }
            catch (Exception)
            {
                Tracer.LogError("LegacyDeviceConfigConverter:ToWatchlistObject: something went wrong");
                throw;
            }
        }
        return payload;
    }

    private static (string profileName, JsonArray agentCfg, JsonArray watchlistCfg) ApplicationCfgFromProfileElement(JsonElement rootElement)
    {
        // Names routed to the watchlist. Every other named entry except profileName goes to the
        // agent list.
        var watchListKeys = new HashSet<string>
        {
            "availableMemory",
            "availableStorage",
            "batteryDepletionPerHour",
            "critical",
            "dataConsumedPerMonth",
            "deviceDrop",
            "deviceDropWindow",
            "lastCheckedIn",
            "lastLocationReport",
            "lastVirusScan"
        };

        var agentCfg = new JsonArray();
        var watchlistCfg = new JsonArray();
        // Stays empty when the profile has no profileName entry; if several appear, the last one
        // wins.
        var profileName = "";

        // The root element must be a JSON array, and items without a name property are ignored.
        foreach (var property in rootElement.EnumerateArray())
        {
            if (!property.TryGetProperty("name", out JsonElement configKey))
            {
                continue;
            }
            var configKeyStr = configKey.GetString()!;
            if (configKeyStr == "profileName")
            {
                profileName = property.GetProperty("value").GetString()!;
                continue;
            }
            if (watchListKeys.Contains(configKeyStr))
            {
                watchlistCfg.Add(property);
                continue;
            }
            agentCfg.Add(property);
        }

        return (profileName, agentCfg, watchlistCfg);
    }

    /// <summary>
    /// Appends every element of the source array to the destination in order; the source must be a
    /// JSON array.
    /// </summary>
    private static void MergeConfigArrayToArray(JsonElement elem, JsonArray dstCfg)
    {
        foreach (var property in elem.EnumerateArray())
        {
            dstCfg.Add(property);
        }
    }
}
