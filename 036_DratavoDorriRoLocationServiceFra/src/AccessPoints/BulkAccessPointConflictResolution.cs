/*
 * Holds per-access-point conflict resolutions; Resolved is true only once Records has at least one
 * entry.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;

public record BulkAccessPointConflictResolution
{
    public IReadOnlyList<AccessPointConflictResolution> Records { get; init; } = [];
    public bool Resolved => Records.Count > 0;
}
