using System;
using System.Text.Json.Serialization;

using Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location.Responses;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Framework.Core;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location;

/// <summary>   Represents a single client device tracked by the Juniper location system.  </summary>
public sealed class JuniperClient
{
    /// <summary>   Initializes a new instance of the <see cref="JuniperClient"/> class.   </summary>
    public JuniperClient()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="JuniperClient"/> class from a response DTO.
    /// </summary>
    /// <param name="orgId">    The organization ID. </param>
    /// <param name="response"> The raw client response.    </param>
    internal JuniperClient(Guid orgId, JuniperClientResponse response)
        : this()
    {
        // Coordinates are converted as meters into the internal unit, so X and Y share the unit
        // used by floor map details.
        X = UnitConverter.Convert(response.X, UnitOfMeasurement.Meters);
        Y = UnitConverter.Convert(response.Y, UnitOfMeasurement.Meters);
        // The source timestamp is in Unix seconds; a zero value maps to the Unix epoch, not to the
        // MinValue default.
        LastSeen = DateTimeOffset.FromUnixTimeSeconds(response.LastSeen);
        Rssi = response.Rssi;
        // An unusable MAC address yields the validator's default instead of an exception, so one
        // bad record does not stop the mapping.
        MacAddress = MacAddressValidator.GetValidOrDefault(response.MacAddress);
        // The map GUID links the client to a floor map element, whose Id uses the same GUID string
        // form.
        IncomingId = response.MapId.ToString();
        // Same org|site format as map elements, so a client's OutgoingId matches the OutgoingId of
        // the floor it is on.
        OutgoingId = JuniperHelper.BuildOutgoingId(orgId, response.SiteId);
        // Derived from the raw RSSI, before any other processing, on a 0..100 scale.
        ConfidenceFactor = JuniperMath.ConfidenceFactor(response.Rssi);
    }

    /// <summary>   Gets the client X-coordinate on the map.   </summary>
    public float X { get; init; } = float.NaN;

    /// <summary>   Gets the client Y-coordinate on the map.   </summary>
    public float Y { get; init; } = float.NaN ;

    /// <summary>   Gets the last-seen timestamp of the client. </summary>
    public DateTimeOffset LastSeen { get; init; } = DateTimeOffset.MinValue;

    /// <summary>   Gets the identifier of the map on which the client was last seen.    </summary>
    public string IncomingId { get; init; } = string.Empty;

    /// <summary>   Gets a compound identifier of the last known map within the DRATAVO hierarchy.    </summary>
    public string OutgoingId { get; init; } = string.Empty;

    /// <summary>   Gets the MAC address of the client.   </summary>
    public string MacAddress { get; init; } = string.Empty;

    /// <summary>   Gets the received signal strength indicator (RSSI) of the client.  </summary>
    public float Rssi { get; init; }

    /// <summary>   Gets the confidence factor of the client.   </summary>
    public int ConfidenceFactor { get; init; }
}
