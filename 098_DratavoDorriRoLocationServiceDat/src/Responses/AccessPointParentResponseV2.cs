/*
 * Wraps the access point list of a V2 response, which starts empty rather than null.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location.Responses;

using System.Collections.Generic;

public record AccessPointParentResponseV2
{
    public List<AccessPointResponseV2> AccessPoints { get; init; } = new();
}
