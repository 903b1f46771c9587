using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.LiveView;

/// <summary>
/// LV session data.
/// </summary>
/// <param name="ClientId">The identifier of a client which the session is revealing its position. Can be a device client in case of MCP-1389 or a person client when locating a person.</param>
/// <param name="SessionId">The session id.</param>
/// <param name="FloorId">The floor id we want LV for.</param>
public record LiveViewSessionData(
    LocationServiceClientId ClientId,
    int SessionId,
    Guid FloorId);
