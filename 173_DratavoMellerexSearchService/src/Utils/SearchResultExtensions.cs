/*
 * Converts user entities into new search result objects by copying their fields. The base-typed
 * overload dispatches on the runtime type to the device or technician overload, so callers holding
 * a CommonUserEntity still get the matching result kind.
 */
using Dratavo.DorriRo.LiveSupport.SearchService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.SearchService.Abstractions.Models;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;

namespace Dratavo.DorriRo.LiveSupport.SearchService.Abstractions.Utils;

public static class SearchResultExtensions
{
    /// <summary>
    /// Device is checked before technician. Any other user becomes a technician hit with only its
    /// id, name and external id, and its other fields stay at their defaults.
    /// </summary>
    public static ISearchResult ToContract(this CommonUserEntity user)
    {
        if (user is DeviceUserEntity de)
        {
            // The static type here is DeviceUserEntity, so this binds to the device overload and
            // does not recurse.
            return de.ToContract();
        }
        else if (user is TechnicianUserEntity te)
        {
            return te.ToContract();
        }
        return new TechnicianSearchResult
        {
            UserId = user.UserId,
            UserName = user.UserName,
            ExternalId = user.ExternalId
        };
    }

    /// <summary>
    /// Copies the shared identity fields plus the device details. Entity fields not listed here
    /// stay at their defaults in the result.
    /// </summary>
    public static ISearchResult ToContract(this DeviceUserEntity participant)
    {
        return new DeviceSearchResult
        {
            UserId = participant.UserId,
            ExternalId = participant.ExternalId,
            UserName = participant.UserName,
            Type = participant.Type,

            OsVersion = participant.OsVersion,
            McConnectionId = participant.McConnectionId,
            FamilyId = participant.FamilyId,
            Family = participant.Family,
            Path = participant.Path,
            IsAgentOnline = participant.IsAgentOnline,
            Kind = participant.Kind
        };
    }

    /// <summary>
    /// Copies the identity fields plus the name and email fields. Unlisted fields stay at their
    /// defaults.
    /// </summary>
    public static ISearchResult ToContract(this TechnicianUserEntity participant)
    {
        return new TechnicianSearchResult
        {
            UserId = participant.UserId,
            ExternalId = participant.ExternalId,
            UserName = participant.UserName,
            Type = participant.Type,

            FirstName = participant.FirstName,
            LastName = participant.LastName,
            Email = participant.Email
        };
    }
}
