using System;

using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Connections;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position;

// We need to get Aruba's Data Provider Connection Checker up and running, but we are
// unable to do so until the main Aruba listener has done its connection setup, and we still need this
// data to start the listener.
//
// So we add a class that we can inject into the main Aruba Position Listener AND the location listener,
// and we can build up their components first so they can fulfill their dependency's construction parameters.
// Note once constructed, they hold no reference to any part of the main Aruba Position Listener, so
// nothing is actually "wired up" otherwise.
// Once the listener is active, we need to then "connect", the dependency. This is done via the entry point,
// ArubaHostBuilder.Create(), which is the only consumer, at just after it builds the Aruba listener.
internal class ArubaDataProviderConnectionCheckerProxy : IConnectionChecker
{
    /// <summary>
    /// This stays null until the listener is built. Until then, CheckConnection reports Unknown
    /// rather than failing.
    /// </summary>
    public IConnectionChecker? RealChecker { get; set; }

    /// <summary>
    /// Calls made before RealChecker is assigned get ConnectionStatus.Unknown for the requested
    /// provider.
    /// </summary>
    public ConnectionStatus CheckConnection(Guid dataProviderId)
        => RealChecker?.CheckConnection(dataProviderId) ?? ConnectionStatus.Unknown(dataProviderId);
}
