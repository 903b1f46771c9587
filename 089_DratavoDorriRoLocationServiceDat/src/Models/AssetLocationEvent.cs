/*
 * Asset location event that Adjust rewrites in place as LOCATION_EVENT, copying TrId into
 * ClientMac and returning the same instance.
 */
using System;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models;


public sealed record AssetLocationEvent : LocationEvent {
    protected override Type EqualityContract => typeof(AssetLocationEvent);
	
    public string TrId { get; set; } = string.Empty;

    public AssetLocationEvent Adjust() {
	    EventType = "LOCATION_EVENT";
	    ClientMac = TrId;
	    return this;
    }
}
