/*
 * Collects one snapshot of the device's cellular connection on Windows and exposes it as an async
 * stream. GetCellularInfo finds a connected WWAN connection profile and builds a CellularInfo from
 * it. The values come from the profile, the default mobile broadband modem, host names and network
 * interfaces matched by the profile's adapter id, and an HTTP request for the public address. With
 * no such profile, or if any step throws, a placeholder record with zero and empty values is
 * returned. Voice and override network types are always 0.
 */
using System.Net.Http;
using System.Net.NetworkInformation;
using Application.Abstractions;
using Domain.ValueObjects;
using Microsoft.Extensions.Logging;
using Windows.Networking;
using Windows.Networking.Connectivity;
using Windows.Networking.NetworkOperators;

namespace Infrastructure.Windows.Api;

public sealed class WindowsCellularApi(ILogger<WindowsCellularApi> logger) : IExternalApi<CellularInfo>
{
    /// <summary>
    /// Yields exactly one item, and only after the whole lookup has finished, including the network
    /// request for the public address.
    /// </summary>
    public async IAsyncEnumerable<CellularInfo> Fetch() { yield return await GetCellularInfo(); }

    private async Task<CellularInfo> GetCellularInfo()
    {
        // Placeholder result. Its carrier is "NO_CARRIER", whereas a found profile with no
        // provider name gives an empty carrier. CellId is not set here, so it keeps the type's
        // default.
        var cellularInfo = new CellularInfo
        {
            SignalStrength = 0,
            Carrier = "NO_CARRIER",
            InternalIp = "",
            PublicIp = "",
            Mac = "",
            DataNetworkType = "",
            IsRoaming = false,
            OverrideNetworkType = 0,
            VoiceNetworkType = 0
        };
        try
        {
            // Only WWAN profiles that are currently connected count; Wi-Fi or Ethernet profiles
            // never reach the code below.
            var profile = await GetConnectionProfile();
            if (profile is null) return cellularInfo;

            return new CellularInfo
            {
                Carrier = GetCellCarrierName() ?? "",
                SignalStrength = profile.GetSignalBars() ?? 0,
                InternalIp = GetCellularInternalIpAddress(profile) ?? string.Empty,
                PublicIp = await GetPublicIpAsync() ?? string.Empty,
                Mac = GetMacAddress(profile) ?? string.Empty,
                IsRoaming = profile.GetConnectionCost().Roaming,
                DataNetworkType = GetWwanNetworkType(profile),
                VoiceNetworkType = 0,
                OverrideNetworkType = 0,
                CellId = await GetCurrentCellIdAsync()
            };
        }
        catch
        {
            return cellularInfo;
        }
    }

    private static async Task<ConnectionProfile?> GetConnectionProfile()
    {
        IReadOnlyList<ConnectionProfile> s = await NetworkInformation.FindConnectionProfilesAsync(
            new ConnectionProfileFilter
            {
                IsWwanConnectionProfile = true,
                IsConnected = true
            });
        // Takes the first profile in the order the API returns them; an empty list gives null.
        return s.Count > 0 ? s[0] : null;
    }

    /// <summary>
    /// Maps the current data class to a generation label: EDGE and GPRS give "2G", UMTS, HSPA and
    /// the CDMA classes give "3G", LteAdvanced gives "4G", and every other value gives "unknown".
    /// </summary>
    internal static string GetWwanNetworkType(ConnectionProfile wwanConnectionProfile) =>
        wwanConnectionProfile.WwanConnectionProfileDetails.GetCurrentDataClass() switch
        {
            WwanDataClass.Edge or WwanDataClass.Gprs => "2G",
            WwanDataClass.Umts or WwanDataClass.Hsdpa or WwanDataClass.Hsupa
                or WwanDataClass.Cdma1xEvdo or WwanDataClass.Cdma1xEvdoRevA or WwanDataClass.Cdma1xEvdoRevB
                or WwanDataClass.Cdma1xEvdv or WwanDataClass.CdmaUmb or WwanDataClass.Cdma3xRtt
                or WwanDataClass.Cdma1xRtt => "3G",
            WwanDataClass.LteAdvanced => "4G",
            WwanDataClass.None => "unknown",
            WwanDataClass.Custom => "unknown",
            _ => "unknown"
        };

    public static string? GetCellCarrierName()
    {
        MobileBroadbandModem? modem = MobileBroadbandModem.GetDefault();
        MobileBroadbandNetwork? currentNetwork = modem?.CurrentNetwork;
        // Null when there is no default modem or it has no current network.
        return currentNetwork?.RegisteredProviderName;
    }

    public static async Task<int?> GetCurrentCellIdAsync()
    {
        MobileBroadbandModem? modem = MobileBroadbandModem.GetDefault();
        MobileBroadbandNetwork? currentNetwork = modem?.CurrentNetwork;
        if (currentNetwork == null) return null;

        MobileBroadbandCellsInfo? cellsInfo = null;
        try
        {
            // Any failure of the cell query is swallowed, leaving cellsInfo null so the method
            // returns null.
            cellsInfo = await currentNetwork.GetCellsInfoAsync();
        }
        catch (Exception)
        {
        }

        if (cellsInfo == null) return null;

        // Checks LTE, then GSM, then UMTS, then CDMA, and takes the first serving cell of the
        // first non-empty list. For example, if the LTE list is empty and GSM has one cell, that
        // GSM cell's id is returned. For CDMA the base station id is used instead.
        int? cellId =
            cellsInfo.ServingCellsLte.Count > 0 ?
                cellsInfo.ServingCellsLte[0].CellId :
                cellsInfo.ServingCellsGsm.Count > 0 ?
                    cellsInfo.ServingCellsGsm[0].CellId :
                    cellsInfo.ServingCellsUmts.Count > 0 ?
                        cellsInfo.ServingCellsUmts[0].CellId :
                        cellsInfo.ServingCellsCdma.Count > 0 ?
                            cellsInfo.ServingCellsCdma[0].BaseStationId :
                            null;

        return cellId;
    }

    public static string? GetCellularInternalIpAddress(ConnectionProfile profile)
    {
        var hostnames = NetworkInformation.GetHostNames();
        Guid interfaceId = profile.NetworkAdapter.NetworkAdapterId;

        // Returns the text of the first IPv4 host name bound to the profile's adapter, or null if
        // none matches.
        return hostnames
                   .FirstOrDefault(h => h.IPInformation?.NetworkAdapter != null
                                        && h.IPInformation.NetworkAdapter.NetworkAdapterId == interfaceId
                                        && h.Type == HostNameType.Ipv4)
                   ?.CanonicalName;
    }

    private string? GetMacAddress(ConnectionProfile connectionProfile)
    {
        var cellularAdapterId = connectionProfile?.NetworkAdapter?.NetworkAdapterId;
        if (cellularAdapterId is null) return null;

        try
        {
            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // The Guid is formatted with braces ("B") and compared case-insensitively, so the
                // comparison matches interface ids written that way.
                if (!networkInterface.Id.Equals(cellularAdapterId.Value.ToString("B"),
                        StringComparison.OrdinalIgnoreCase)) continue;
                var physicalAddress = networkInterface.GetPhysicalAddress();
                // Each byte becomes two uppercase hex digits joined by colons; bytes 0x0A and 0xFF
                // give "0A:FF".
                return string.Join(":", physicalAddress.GetAddressBytes().Select(b => b.ToString("X2")));
            }
        }
        catch (NetworkInformationException ex)
        {
            logger.LogError("Error retrieving network interfaces: {Message}", ex.Message);
        }
        catch (Exception ex)
        {
            logger.LogError("Unexpected error in GetActiveNetworkInterface: {Message}", ex.Message);
        }

        // Reached when no interface matches or after an error has been logged.
        return null;
    }

    private async Task<string> GetPublicIpAsync()
    {
        try
        {
            // A new client is created for each call and disposed when the method exits.
            using var client = new HttpClient();
            return await client.GetStringAsync("https://api.ipify.org");
        }
        catch (HttpRequestException e)
        {
            logger.LogError("Network error while fetching public IP: {Message}", e.Message);
        }
        catch (TaskCanceledException e)
        {
            logger.LogError("Request timed out: {Message}", e.Message);
        }
        catch (Exception e)
        {
            logger.LogError("Unexpected error while fetching public IP: {Message}", e.Message);
        }

        // The response body is returned as received; any failure is logged and gives an empty
        // string.
        return string.Empty;
    }
}
