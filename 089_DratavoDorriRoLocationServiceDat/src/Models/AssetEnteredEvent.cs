/*
 * Asset entry event that Adjust rewrites in place as DEVICE_ENTERED, copying TrId into ClientMac
 * and returning the same instance.
 */
using System;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models;

public sealed record AssetEnteredEvent : DeviceEnteredEvent {
    protected override Type EqualityContract => typeof(AssetEnteredEvent);

    public string TrId { get; set; } = string.Empty;

    public AssetEnteredEvent Adjust() {
        EventType = "DEVICE_ENTERED";
        ClientMac = TrId;
        return this;
    }
}
