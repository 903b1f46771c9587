using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position;

/// <summary>
/// Provides miscellaneous services by including Extreme API client.
/// </summary>
public interface IExtremeClientUtil
{
    /// <summary>
    /// Determine whether the clients is in Extreme's All Connected list.
    /// </summary>
    /// <param name="dataProviderId">The Guid of a particular ExtremeDataProviderConfig.</param>
    /// <param name="extremeEventClientMac">The mac address of a particular client device.</param>
    /// <returns>True, if the client is in Extreme's All Connected list.</returns>
    Task<bool> IsClientConnected(Guid dataProviderId, string extremeEventClientMac);
}
