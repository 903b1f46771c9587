using Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.FindDevice;

/// <summary>
///     Contains properties related to an indoor position. This includes the position values
///     as well as information about the environment.
/// </summary>
public record IndoorData(IndoorPosition Position, Guid? LocationImageId);
