/*
 * Builds access point records for one floor by joining three inputs: positioned tree devices
 * matched by MAC address, device details, and radio entities matched by device id. A device is
 * kept only when it has a radio entity, at least one BSSID pulled from the radios' raw "wlans"
 * JSON, and a tree entry with coordinates. Every placement gets the same floor image id.
 */
using System.Text.Json;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions;
using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location;

internal static class ExtremeAccessPointMapper
{
    public static List<AccessPoint> ToAccessPoints(
        ICollection<XiqLocationTreeDevice> devicesWithCoordinates,
        IEnumerable<XiqDevice> devices,
        ICollection<XiqRadioEntity> radioInformation,
        Guid floorImageId)
    {
        // MACs compare ignoring case, so "AA:BB" matches "aa:bb"; a duplicate MAC here, or a
        // duplicate device id on the next line, makes ToDictionary throw.
        var treeDeviceMap = devicesWithCoordinates.ToDictionary(d => d.Mac_address, StringComparer.OrdinalIgnoreCase);
        var radioInformationMap = radioInformation.ToDictionary(r => r.Device_id);

        var accessPoints = new List<AccessPoint>();

        foreach (var device in devices)
        {
            // Devices with no radio entity produce no access point.
            if (!radioInformationMap.TryGetValue(device.Id, out var radios))
            {
                continue;
            }

            var bssIds = GetBssIdInfo(radios);
            // A null from GetBssIdInfo means no radio yielded a complete SSID/BSSID pair.
            if (bssIds is null
                || !treeDeviceMap.TryGetValue(device.Mac_address, out var treeDevice))
            {
                continue;
            }

            // Name and base MAC come from the tree entry, while the model comes from the device
            // record.
            accessPoints.Add(new AccessPoint
            {
                Name = treeDevice.Device_name,
                Manufacturer = "Extreme",
                Model = device.Product_type,
                BssIds = bssIds,
                BaseMacAddress = treeDevice.Mac_address,
                AccessPointPlacementModel = new AccessPointPlacementModel
                {
                    Position = new(treeDevice.X, treeDevice.Y),
                    FloorImageId = floorImageId,
                    DeviceType = SmartObjectType.AccessPoint,
                    AccessPointId = Guid.Empty
                }
            });
        }

        return accessPoints;
    }

    private static List<BssIdInfo>? GetBssIdInfo(XiqRadioEntity radios)
    {
        var allBssIds = new List<BssIdInfo>();

        foreach (var radio in radios.Radios)
        {
            // "wlans" arrives untyped in AdditionalProperties, so a radio where it is missing or
            // is not a JSON array adds nothing.
            if (!radio.AdditionalProperties.TryGetValue("wlans", out var wlans)
                || wlans is not JsonElement { ValueKind: JsonValueKind.Array } wlansElement)
            {
                continue;
            }

            foreach (var wlan in wlansElement.EnumerateArray())
            {
                // WLAN objects lacking a string "ssid" or "bssid" are skipped below.
                var ssid = wlan.TryGetProperty("ssid", out var ssidElement)
                    && ssidElement.ValueKind == JsonValueKind.String ? ssidElement.GetString() : null;
                var bssId = wlan.TryGetProperty("bssid", out var bssIdElement)
                    && bssIdElement.ValueKind == JsonValueKind.String ? bssIdElement.GetString() : null;
                if (ssid is not null && bssId is not null)
                {
                    allBssIds.Add(BssIdInfo.CreateDataProviderBssId(bssId, ssid));
                }
            }
        }

        // An empty list becomes null so the caller can skip the device with a single check.
        return allBssIds.Count > 0 ? allBssIds : null;
    }
}
