using System.Collections.Generic;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;

/// <summary>
/// Represent the position updates sent to active sessions.
/// </summary>
/// <param name="SessionIds">List of session ids, consider this as a list of subscribers who will receive the update.</param>
/// <param name="Position">The indoor position for the left lower corner of the map that associates to the updated device.</param>
public record LiveViewPositionUpdate(IList<int> SessionIds, LiveViewIndoorPosition Position);
