/*
 * Reads Wi-Fi state on Linux by running nmcli through the shell runner and parsing its multiline
 * terse output. Fetch yields exactly one WifiInfo per call, built by GetWifiInfo. Every scanned
 * access point that has a BSSID goes into the access point list. Only the row marked as in use
 * fills the connection fields. Any exception during the scan or the parsing is logged at debug
 * level and replaced by an empty result.
 */
using Application.Abstractions;
using Domain.ValueObjects;
using Infrastructure.Linux.Utils;
using Microsoft.Extensions.Logging;

namespace Infrastructure.Linux;

public sealed class LinuxWifiApi(ShellRunner shell, ILogger<LinuxWifiApi> logger) : IExternalApi<WifiInfo> {
    public async IAsyncEnumerable<WifiInfo> Fetch() {
        yield return await GetWifiInfo();
    }
    
    private async Task<WifiInfo> GetWifiInfo() {
        // Returned when anything in the try block throws: empty strings, zero numbers, an empty
        // BSSID and no access points.
        var fallBackResult = new WifiInfo {
            Bssid = Bssid.Empty,
            Dns = "",
            Frequency = 0,
            IsMetered = false,
            SignalStrength = 0,
            Ssid = "",
            SubnetMask = "",
            AvailableAccessPoints = [],
            Channel = 0
        };

        try {
            // Request only cols IN-USE, SSID, BSSID, FREQ, SIGNAL for all bssids in range
            var wifiScanRaw = await shell.RunAsync("nmcli",
                $"--mode multiline --terse -f IN-USE,SSID,BSSID,FREQ,SIGNAL dev wifi");

            // Split results into individual properties
            var wifiScanCollection = wifiScanRaw.Split('\n', StringSplitOptions.RemoveEmptyEntries);

            var wifiDict = new Dictionary<string, string>();
            var bssidList = new List<BssidData>();
            
            // Each row has 5 properties
            for (var i = 0; i < wifiScanCollection.Length; i += 5) {
                // Check if active connection
                var isConnected = wifiScanCollection[i].StartsWith("IN-USE:*");
                var curBssid = "";
                var level = 0;

                // parse properties by index
                for (var j = 1; j < 5; j++) {
                    // Limiting the split to two parts keeps any further colons in the value, as in
                    // a BSSID.
                    var parts = wifiScanCollection[i + j].Split(':', 2, StringSplitOptions.TrimEntries);
                    if (parts.Length == 2) {
                        var key = parts[0];
                        var value = parts[1];

                        if (isConnected)
                            wifiDict[key] = value;

                        if (key == "BSSID") curBssid = value;
                        if (key == "SIGNAL") int.TryParse(value, out level);
                    }
                }

                // Rows where no BSSID was parsed are left out of the access point list.
                if (!string.IsNullOrEmpty(curBssid))
                    bssidList.Add(new BssidData { Bssid = curBssid, Level = level, Connected = isConnected ? 1 : 0 });
            }

            return new WifiInfo {
                Ssid = wifiDict.TryGetValue("SSID", out var ssid) ? ssid : "",
                SignalStrength = int.TryParse(wifiDict.GetValueOrDefault("SIGNAL"), out var signal) ? signal / 25 : 0,
                IsMetered = false,
                Frequency = int.TryParse(wifiDict.GetValueOrDefault("FREQ")?.Split(' ')[0],
                    out var freq)
                    ? freq
                    : 0,
                Bssid = wifiDict.TryGetValue("BSSID", out var bssid) ? new Bssid(bssid) : Bssid.Empty,
                Dns = "", // Not possible to get via. nmcli
                SubnetMask = "", // Only available for device itself via. nmcli
                AvailableAccessPoints = bssidList.ToList(),
                Channel = 0 // Not used
            };
        }
        catch {
            logger.LogDebug("Failed to parse wifi data ");
            return fallBackResult;
        }
    }
}
