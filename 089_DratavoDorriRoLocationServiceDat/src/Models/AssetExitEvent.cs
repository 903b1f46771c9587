/*
 * Asset exit event that Adjust rewrites as DEVICE_EXIT with TrId as ClientMac before calling the
 * base adjustment, which therefore sees the TrId value.
 */
using System;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Caching;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models;

public sealed  record AssetExitEvent : DeviceExitEvent {
	protected override Type EqualityContract => typeof(AssetExitEvent);

    public string TrId { get; set; } = string.Empty;

    public override DeviceExitEvent Adjust(IDevicePositionCache cache) {
        EventType = "DEVICE_EXIT";
        ClientMac = TrId;
        base.Adjust(cache);
        return this;
    }
}
