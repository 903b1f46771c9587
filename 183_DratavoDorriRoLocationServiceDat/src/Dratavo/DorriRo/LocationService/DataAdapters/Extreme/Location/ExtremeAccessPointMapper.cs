/*
 * Joins three vendor feeds into access point records for one floor image: located devices, the
 * device inventory and per-device radio data. Located devices are indexed by MAC address and radio
 * entries by device id. An inventory device yields a record only when all of these hold: it
 * matches exactly one radio entry, that entry has at least one usable BSSID, it matches exactly
 * one located device, and that device has finite, non-zero coordinates. Radio data is read from
 * loosely typed JSON, and bad entries are logged and skipped instead of thrown.
 */
using EasyCaching.Core;
using NetTopologySuite.Geometries;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions;
using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;
using Dratavo.DorriRo.LocationService.Framework.Core;
using System.Text.Json;

using Microsoft.Extensions.Logging;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location
{
    internal sealed class ExtremeAccessPointMapper : IExtremeAccessPointMapper
    {
        private readonly ILogger<ExtremeAccessPointMapper> _logger;
        /// <summary>
        /// A coordinate whose absolute value is below this threshold counts as unset. For example,
        /// X = 0.0004 rejects the device even when Y = 12.5.
        /// </summary>
        private const double CoordinateEpsilon = 0.001;

        public ExtremeAccessPointMapper(ILogger<ExtremeAccessPointMapper> logger)
        {
            _logger = logger;
        }
        
        public List<AccessPoint> ToAccessPoints(
            IEnumerable<XiqLocationTreeDevice> devicesWithCoordinates,
            IEnumerable<XiqDevice> devices,
            IEnumerable<XiqRadioEntity> radioInformation,
            Guid floorImageId)
        {
            // Invalid MACs are dropped before grouping. A MAC that appears more than once,
            // ignoring case, is dropped entirely, so an ambiguous position never reaches the
            // output. The case-insensitive dictionary lets an inventory MAC such as "AA:BB" match
            // a located "aa:bb".
            var locationDeviceByMac = devicesWithCoordinates
                .Where(device => MacAddressValidator.Validate(device.Mac_address))
                .GroupBy(device => device.Mac_address, StringComparer.OrdinalIgnoreCase)
                .Where(group => group.Count() == 1)
                .ToDictionary(
                    group => group.Key,
                    group => group.Single(),
                    StringComparer.OrdinalIgnoreCase);

            // Radio entries follow the same ambiguity rule: a device id with two entries gets no
            // access point at all.
            var radiosByDeviceId = radioInformation
                .GroupBy(radio => radio.Device_id)
                .Where(group => group.Count() == 1)
                .ToDictionary(group => group.Key, group => group.Single());

            var accessPoints = new List<AccessPoint>();
            foreach (var device in devices)
            {
                if (!radiosByDeviceId.TryGetValue(device.Id, out var radio))
                {
                    continue;
                }
                var bssIdList = GetBssIdList(radio);
                // Null covers both a missing Radios collection and radios with no usable wlan
                // entries.
                if (bssIdList == null)
                {
                    continue;
                }
                if (!locationDeviceByMac.TryGetValue(device.Mac_address, out var locationDevice))
                {
                    continue;
                }
                // Values from the located device take precedence. The inventory's values are used
                // next, and "Unknown" only when both are null.
                var name = locationDevice.Device_name ?? device.Hostname ?? "Unknown";
                var model = locationDevice.Product_type ?? device.Product_type ?? "Unknown";

                // Devices with missing coordinates are never added to the list.
                if (!double.IsFinite(locationDevice.X) || !double.IsFinite(locationDevice.Y) ||
                    Math.Abs(locationDevice.X) < CoordinateEpsilon || Math.Abs(locationDevice.Y) < CoordinateEpsilon)
                {
                    _logger.LogDebug("Skipping device with MacAddress: {MacAddress} due to invalid coordinates X: {X}, Y: {Y}",
                        locationDevice.Mac_address, locationDevice.X, locationDevice.Y);
                    continue;
                }

                accessPoints.Add(new AccessPoint
                {
                    Name = name,
                    Manufacturer = "Extreme",
                    Model = model,
                    BssIds = bssIdList,
                    BaseMacAddress = locationDevice.Mac_address,
                    AccessPointPlacementModel = new AccessPointPlacementModel
                    {
                        AccessPointId = Guid.Empty,
                        Position = new Point(locationDevice.X, locationDevice.Y),
                        FloorImageId = floorImageId,
                        DeviceType = SmartObjectType.AccessPoint
                    }
                });
            }
            
            return accessPoints;
        }

        /// <summary>
        /// Gathers the BSSIDs from every radio's "wlans" array into one flat list for the device.
        /// It returns null instead of an empty list, so the caller needs only one check to skip the
        /// device.
        /// </summary>
        private List<BssIdInfo>? GetBssIdList(XiqRadioEntity radios)
        {
            if (radios.Radios == null)
            {
                _logger.LogError("Failed to get radios for Device with Id: {Id}", radios.Device_id);
                return null;
            }
            var bssIdInfos = new List<BssIdInfo>();
            
            foreach (var radio in radios.Radios)
            {
                if (radio == null)
                {
                    _logger.LogError("Skipping null radio entry for Device with Id: {Id}", radios.Device_id);
                    continue;
                }
                
                // We are casting the Dictionary<string, object?> to a Json element
                if (!radio.AdditionalProperties.TryGetValue("wlans", out var value) || 
                    value is not JsonElement radioArrayElement || 
                    radioArrayElement.ValueKind != JsonValueKind.Array)
                {
                    _logger.LogError("Failed to get 'wlans' property for radio of Device with Id: {Id}", radios.Device_id);
                    continue;
                }

                //  We iterate through wlans and retrieve the needed properties ssid/bssid
                foreach (var radioArray in radioArrayElement.EnumerateArray())
                {
                    // A failing wlan drops only that entry; its siblings and the other radios are
                    // still read.
                    var info = GetBssIdInfo(radioArray, radios.Device_id);
                    if(info is null)
                    {
                        continue;
                    }
                    bssIdInfos.Add(info);
                }
            }
            return bssIdInfos.Count > 0 ? bssIdInfos : null;
        }
        /// <summary>
        /// A wlan needs a non-blank string "bssid", or the entry is dropped with an error. A
        /// missing, non-string or blank "ssid" becomes "Unknown" and is logged only at debug level.
        /// For example, {"ssid": 5, "bssid": "aa:bb"} yields ssid "Unknown" with bssid "aa:bb".
        /// </summary>
        private BssIdInfo? GetBssIdInfo(JsonElement wlan, long id)
        {
            var hasSsid = wlan.TryGetProperty("ssid", out var ssidElement);
            var hasBssid = wlan.TryGetProperty("bssid", out var bssidElement);
            // The ValueKind check comes first because JsonElement.GetString throws for kinds other
            // than String and Null.
            var ssid = hasSsid && ssidElement.ValueKind is JsonValueKind.String ? ssidElement.GetString() : null;
            var bssid = hasBssid && bssidElement.ValueKind is JsonValueKind.String ? bssidElement.GetString() : null;
                             
            if (string.IsNullOrWhiteSpace(ssid))
            {
                _logger.LogDebug("Failed to get a valid 'ssid' value for radio of Device with Id: {Id}. Ssid is defaulting to 'Unknown'.", id);
                ssid = "Unknown";
            }
                                
            if (string.IsNullOrWhiteSpace(bssid))
            {
                _logger.LogError("Failed to get a valid 'bssid' value for radio of Device with Id: {Id}", id);
                return null;
            }

            return BssIdInfo.CreateDataProviderBssId(bssid, ssid);
        }
    }
}
