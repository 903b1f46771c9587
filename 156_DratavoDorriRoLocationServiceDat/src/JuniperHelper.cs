using System;
using System.Linq;

using Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location.Responses;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location;

/// <summary>
/// Helper methods for constructing and parsing Juniper-specific identifiers.
/// </summary>
internal static class JuniperHelper
{
    /// <summary>   The delimiter. </summary>
    private const char Delimiter = '|';

    /// <summary>   Parses  a map folder's identifier and returns the discrete components. </summary>
    /// <param name="floorReference">   The floor reference object that holds the map folder identifier. </param>
    /// <returns>
    /// A tuple containing: (0) extracted organization ID, if advertised; empty string otherwise,
    /// (1) extracted site ID, if advertised; empty string otherwise, and (2) extracted map ID,
    /// if advertised; empty string otherwise.
    /// </returns>
    internal static (string OrgId, string SiteId, string MapId) ParseFloorReferenceForAddress(FloorReference floorReference)
    {
        (var orgId, var siteId) = ParseOutgoingId(floorReference.OutgoingId);

        // A null map ID becomes an empty string so callers always get three non-null components.
        return (orgId, siteId, floorReference.IncomingId is null ? string.Empty : floorReference.IncomingId.Trim());
    }

    /// <summary>   Parses a compound outgoing ID and returns the individual components.   </summary>
    /// <remarks>
    /// The compound outgoing id consists of the organization ID and the site ID separated by the delimiter.
    /// Any content present after the site ID is ignored. Additionally, leading/trailing whitespace is
    /// removed from all components.
    /// </remarks>
    /// <param name="outgoingId">   The outgoing identifier to parse.   </param>
    /// <returns>
    /// Tuple containing the extracted (0) organization ID and (1) site ID. If no value can be extracted,
    /// the corresponding component will be blank.
    /// </returns>
    internal static (string OrgId, string SiteId) ParseOutgoingId(string outgoingId)
    {
        // Null, empty and whitespace-only input all give two blank components instead of failing
        // in Split.
        if (string.IsNullOrWhiteSpace(outgoingId))
        {
            return (string.Empty, string.Empty);
        }

        // A limit of 3 keeps org and site as separate pieces and puts everything after them in the
        // third piece, which Take(2) drops. Empty pieces are removed first, so "|abc" gives org
        // "abc" and a blank site.
        var result = outgoingId
            .Split(Delimiter, 3, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Take(2)
            .Select(item => item.Trim())
            .ToArray();

        // Missing components come back as empty strings, never null; e.g. "a" gives ("a", "").
        return (result.Length > 0 ? result[0] : "", result.Length > 1 ? result[1] : "");
    }

    /// <summary>   Builds a compound outgoing ID from the organization ID and site ID.    </summary>
    /// <param name="orgId">    The organization ID.    </param>
    /// <param name="siteId">   The site ID.    </param>
    /// <returns>   The compound outgoing ID.  </returns>
    internal static string BuildOutgoingId(Guid orgId, Guid siteId) =>
        $"{orgId}{Delimiter}{siteId}";

    /// <summary>   Builds a FloorReference object from the specified organization ID, site ID, and map ID.    </summary>
    /// <param name="orgId">    The organization ID.    </param>
    /// <param name="siteId">   The site ID.    </param>
    /// <param name="mapId">    The map ID. </param>
    /// <returns>   Resulting FloorReference object. </returns>
    internal static FloorReference BuildFloorReference(Guid orgId, Guid siteId, Guid mapId) =>
        new()
        {
            IncomingId = $"{mapId}",
            OutgoingId = BuildOutgoingId(orgId, siteId),
        };
}
