using Microsoft.Extensions.Configuration;

using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;

namespace Dratavo.DorriRo.LocationService.Integration.AgentService;

/// <summary>
/// Reads "landanix_instance_id" on every access, so ServerId is null when the setting is absent or not
/// an integer.
/// </summary>
internal class LandanixServerDiscoverer(IConfiguration configuration) : IServerDiscoverer
{
    private readonly IConfiguration _configuration = configuration;

    public int? ServerId => _configuration.GetValue<int?>("landanix_instance_id");

    public ServerType ServerType => ServerType.Landanix;
}
