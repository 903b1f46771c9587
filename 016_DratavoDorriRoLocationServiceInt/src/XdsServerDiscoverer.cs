using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;

namespace Dratavo.DorriRo.LocationService.Integration.ManagementService;

/// <summary>
/// Reports the current host's id from the host provider as the server id, read again on each
/// access, and always reports the Xds server type.
/// </summary>
internal class XdsServerDiscoverer : IServerDiscoverer
{
    private readonly IReadOnlyHostProvider _hostProvider;

    public XdsServerDiscoverer(IReadOnlyHostProvider hostProvider)
    {
        _hostProvider = hostProvider;
    }

    public int? ServerId => _hostProvider.CurrentHost.HostId;

    public ServerType ServerType => ServerType.Xds;
}
