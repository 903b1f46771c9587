/*
 * Contract for finding the access points that changed for a set of locations and for applying
 * those changes, each optionally under a cooldown.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;

public interface IAccessPointImporter
{
    public Task<List<AccessPoint>> GetChangedAccessPoints(
        IEnumerable<Guid> locationsIds,
        bool useCoolDown,
        CancellationToken token);

    /// <summary>
    /// Takes the same location ids and cooldown flag as GetChangedAccessPoints, plus a user id that
    /// may be null.
    /// </summary>
    Task<List<AccessPoint>> UpdateChangedAccessPoints(
        IEnumerable<Guid> locationsIds,
        bool useCoolDown,
        Guid? userId,
        CancellationToken token);
}
