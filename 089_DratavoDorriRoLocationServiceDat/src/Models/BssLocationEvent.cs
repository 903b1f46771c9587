/*
 * Location event model that adds an SSID string, empty by default, to the base location fields.
 */
using System;

using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models.Base;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models;

public record BssLocationEvent : BaseLocationEvent {
    protected override Type EqualityContract => typeof(BssLocationEvent);

    public string SSID { get; set; } = string.Empty;
}
