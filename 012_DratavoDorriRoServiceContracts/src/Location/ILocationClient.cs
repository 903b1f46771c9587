using Dratavo.Api.Metadata;
using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Service.Contracts.Location;

/// <summary>
/// Client of the location manager service (020) as the live view reads it: the building/floor summaries.
/// </summary>
[ServiceClient("locationManager")]
[RoutePrefix("location")]
public interface ILocationClient : IBasicConnection
{
    [HttpGet]
    [Route("summary")]
    Task<object> GetLocations();
}
