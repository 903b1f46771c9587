/*
 * Reports this host as a location server, with its id read from configuration.
 */
using Microsoft.Extensions.Configuration;

using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.Comm;

using IServerDiscoverer = Framework.Contracts.Comm.IServerDiscoverer;

internal class LocationServerDiscoverer : IServerDiscoverer
{
    private readonly IConfiguration _configuration;

    /// <summary>
    /// Reads CommConfiguration:ServerId on every access. The result is null when the value is
    /// missing or not an integer.
    /// </summary>
    public int? ServerId => int.TryParse(_configuration.GetSection("CommConfiguration").GetSection("ServerId").Value, out var result) ? result : null;
    public ServerType ServerType => ServerType.LocationServer;

    public LocationServerDiscoverer(IConfiguration configuration)
    {
        _configuration = configuration;
    }
}
