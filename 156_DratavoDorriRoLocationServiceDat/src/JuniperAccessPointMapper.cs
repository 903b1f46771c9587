/*
 * Converts Juniper device, WLAN and WX tag responses into AccessPoint records placed on a single
 * floor image. MapToAccessPoints walks each device, gathers its non-null radio bands through
 * GetRadioBands and resolves one SSID per band with FindSsid, which calls IsSsidFromWxTags for
 * WLANs scoped by tag. The BSSIDs generated for every band are collected, and devices that yield
 * none are left out.
 */
using NetTopologySuite.Geometries;
using Dratavo.DorriRo.LocationService.DataAdapters.Common.AccessPoints;
using Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location.Responses;
using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location
{
    internal static class JuniperAccessPointMapper
    {
        public static List<AccessPoint> MapToAccessPoints(
            List<JuniperDevicesResponse> devices,
            List<JuniperWlansResponse> wlans,
            List<JuniperWxTagsResponse> wxTags,
            Guid floorImageId)
        {
            var accessPoints = new List<AccessPoint>();

            foreach (var device in devices)
            {
                var radioBands = GetRadioBands(device);
                var bssIds = new List<BssIdInfo>();

                foreach (var radioBand in radioBands)
                {
                    // An SSID is looked up only when the band carries exactly one WLAN; with 0 or
                    // 3 WLANs, for example, the band gets "Unknown" without searching.
                    var ssid = radioBand.NumWlans == 1
                        ? FindSsid(device, radioBand, wlans, wxTags)
                        : "Unknown";

                    // The list built from earlier bands is passed in and replaced by the returned
                    // list, so each band is generated with the device's prior BSSIDs supplied.
                    bssIds = BssIdUtils.GenerateBssIds(radioBand.Mac, ssid, bssIds, 1, radioBand.NumWlans, true);
                }

                // A device with no radio bands, or none that produce BSSIDs, yields no access
                // point.
                if (bssIds.Count == 0)
                {
                    continue;
                }

                accessPoints.Add(new AccessPoint
                {
                    Name = device.Name,
                    Manufacturer = "Juniper",
                    Model = device.Model,
                    BssIds = bssIds,
                    BaseMacAddress = device.BaseMacAddress,
                    AccessPointPlacementModel = new AccessPointPlacementModel
                    {
                        AccessPointId = Guid.Empty,
                        Position = new Point(device.X, device.Y),
                        FloorImageId = floorImageId,
                        DeviceType = SmartObjectType.AccessPoint,
                    },
                });
            }

            return accessPoints;
        }

        /// <summary>
        /// Bands are added in 2.4, 5, 6 order, and a null band is skipped, so a device reporting
        /// only 5 and 6 gets two entries.
        /// </summary>
        private static List<JuniperBandResponse> GetRadioBands(JuniperDevicesResponse device)
        {
            var bands = new List<JuniperBandResponse>();
            if (device.RadioStats.Band24 != null) { bands.Add(device.RadioStats.Band24); }
            if (device.RadioStats.Band5 != null) { bands.Add(device.RadioStats.Band5); }
            if (device.RadioStats.Band6 != null) { bands.Add(device.RadioStats.Band6); }
            return bands;
        }

        private static string FindSsid(
            JuniperDevicesResponse device,
            JuniperBandResponse radioBand,
            List<JuniperWlansResponse> wlans,
            List<JuniperWxTagsResponse> wxTags)
        {
            var usage = radioBand.Usage;

            foreach (var wlan in wlans)
            {
                if (!wlan.Bands.Contains(usage)) { continue; }

                // WLANs are checked in list order and the first match wins: "site" matches any
                // device whose band usage is listed, "aps" matches by device id, and any other
                // scope never matches.
                var match = wlan.ApplyTo switch
                {
                    "site" => true,
                    "aps" => wlan.ApIds != null && wlan.ApIds.Contains(device.Id),
                    "wxtags" => wlan.WxTagIds != null && IsSsidFromWxTags(wxTags, device.Id, wlan.WxTagIds),
                    _ => false
                };

                if (match) { return wlan.Ssid; }
            }

            return "Unknown";
        }

        private static bool IsSsidFromWxTags(
            List<JuniperWxTagsResponse> wxTags,
            Guid deviceId,
            List<Guid> tagIds)
        {
            foreach (var tagId in tagIds)
            {
                // A tag id absent from wxTags, or a null wxTags list, gives no tag and is passed
                // over; the first tag whose values include the device returns true.
                var tag = wxTags?.FirstOrDefault(x => x.Id == tagId);
                if (tag?.Values != null && tag.Values.Contains(deviceId))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
