using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Dratavo.DorriRo.VideoAgent.Discovery.Helpers;

/// <summary>
/// Provides methods to look up manufacturer information using OUI), the first 3 bytes of a network interface's MAC address (in uppercase) eg. 42985a
/// </summary>
public static class OuiLookup
{
    private const string OuiFilePath = "oui-mac-prefix.txt";

    /// <summary>
    /// Filled once on first lookup and never cleared; if the resource is missing or fails to load,
    /// the map stays empty and every call retries the load.
    /// </summary>
    private static Dictionary<string, string> ParsedOuiMap { get; } = new();

    /// <summary>
    /// Gets the manufacturer name for the specified MAC address by looking up its OUI (first three bytes).
    /// </summary>
    /// <param name="macAddress">The MAC address in the format 00-11-22-33-44-55</param>
    /// <returns>The manufacturer name associated with the OUI, or an empty string if not found.</returns>
    public static string GetManufacturer(string macAddress)
    {
        if (string.IsNullOrWhiteSpace(macAddress))
        {
            return string.Empty;
        }

        // Load OUI mapping if not already loaded
        if (ParsedOuiMap.Count == 0)
        {
            ParseOuiFile();
        }

        // Scans up to the third hyphen so the prefix is the first three bytes; for
        // 00-11-22-33-44-55 the index stops at 8 and the prefix becomes 001122.
        var count = 0;
        var oui = 0;
        for (; oui < macAddress.Length; oui++)
        {
            if (macAddress[oui] == '-')
            {
                count++;
                if (count == 3)
                {
                    break;
                }
            }
        }

        // Input without hyphens never hits the break, so the whole string is used as the key.
        var ouiNormalized = macAddress[..oui].Replace("-", string.Empty).ToUpperInvariant();

        return ParsedOuiMap.GetValueOrDefault(ouiNormalized, "");
    }

    /// <summary>
    /// Parses the embedded OUI file and loads it into the ParsedOuiMap dictionary for quick lookups.
    /// The OUI file is expected to be a tab-delimited file with OUI-prefix in the first column, possibly abbreviated manufacturer name in the second column and full manufacturer name in the third column. Only the manufacturer name will be used for OUI lookups.
    /// </summary>
    private static void ParseOuiFile()
    {
        try
        {
            var assembly = Assembly.GetExecutingAssembly();
            // Matches by suffix because resource names carry the assembly's namespace prefix; more
            // than one match makes SingleOrDefault throw, which the catch below swallows.
            var ouiResource = assembly.GetManifestResourceNames().SingleOrDefault(str => str.EndsWith(OuiFilePath, StringComparison.InvariantCulture));

            if (ouiResource is null)
            {
                return;
            }

            using var stream = assembly.GetManifestResourceStream(ouiResource);

            if (stream is null)
            {
                return;
            }

            using var reader = new StreamReader(stream);

            while (reader.ReadLine() is { } line)
            {
                var parts = line.Split('\t', StringSplitOptions.RemoveEmptyEntries);
                // A line with a single column makes parts[1] throw, which stops parsing but keeps
                // the entries already read; later duplicate prefixes overwrite earlier ones.
                ParsedOuiMap[parts[0].Trim()] = parts.Length > 2 ? parts[2].Trim() : parts[1].Trim();
            }
        }
        catch (Exception)
        {

        }
    }
}
