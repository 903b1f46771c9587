using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;

namespace Dratavo.DorriRo.LocationService.Hosting.Client.Comm;

/// <summary>
/// Implementation of <see cref="IServerDiscoverer"/> that returns a fixed server type.
/// </summary>
internal class DefaultServerDiscoverer(ServerType serverType) : IServerDiscoverer
{
    /// <inheritdoc />
    public int? ServerId => null;

    /// <inheritdoc />
    public ServerType ServerType { get; } = serverType;
}
