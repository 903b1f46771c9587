using System;
using System.Collections.Generic;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

/// <summary>
/// Collections default to empty rather than null, so readers can enumerate them directly; Children
/// is mutable after construction while both ancestor lists are read-only.
/// </summary>
public sealed class MapRelationshipData
{
    /// <summary>
    /// Gets the child <see cref="MapElement"/> collection, which are entities belonging to the <see cref="MapElement"/>.
    /// </summary>
    public IList<MapElement> Children { get; init; } = new List<MapElement>();

    /// <summary>
    /// Gets the collection of ancestors of the <see cref="MapElement"/>.
    /// </summary>
    public IReadOnlyList<string> Ancestors { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Gets the collection of ids of ancestors of the <see cref="MapElement"/>.
    /// </summary>
    public IReadOnlyList<string> AncestorsIds { get; init; } = Array.Empty<string>();
}
