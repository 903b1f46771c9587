using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;

/// <summary>
/// Exposes which kind of server this process runs as.
/// </summary>
public interface IServerDiscoverer
{
    /// <summary>
    /// Identifier, if the server is an instance of XDM, XDS, LANDANIX or ZDC.
    /// </summary>
    int? ServerId { get; }

    /// <summary>
    /// The type of the LocationManagementService server.
    /// </summary>
    ServerType ServerType { get; }
}
