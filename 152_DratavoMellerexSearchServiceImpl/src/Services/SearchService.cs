/*
 * Answers a search by running a participant search and a support-room search at the same time and
 * joining their results. Each search reads the optional filter separately: with no filter both
 * run, because participants default to contacts plus super users and rooms default to requests.
 * Take and skip go straight to the participant search, while room results are fetched up to take
 * plus skip and trimmed here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Mellerex.ParticipantService.Interfaces;
using Dratavo.Mellerex.RoomService.Common.Services;
using Dratavo.Mellerex.SearchService.Interfaces;
using Dratavo.Mellerex.SearchService.Models;
using Dratavo.Mellerex.SearchService.Utils;
using Dratavo.Mellerex.Share.Model.Room;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Search;
using Dratavo.Mellerex.Share.Model.Users;

namespace Dratavo.Mellerex.SearchService.Implementation.Services;

internal class SearchService (
    IExternalParticipantSearchService externalParticipantSearchService,
    IRoomService roomService) : ISearchService
{
    /// <summary>
    /// Page size used whenever take is null.
    /// </summary>
    private readonly int _defaultResultCount = 10;
    public async Task<IEnumerable<ISearchResult>> Search(Guid callerId,
        string searchText, SearchFilter? filter, int? take, int? skip)
    {
        // Both tasks start before either is awaited. With take 5 and skip 10, participants are
        // asked for 5 after skipping 10, and rooms for 15 of which the first 10 are dropped, so up
        // to 10 results come back in all.
        var tasks = new List<Task<IEnumerable<ISearchResult>>>()
        {
            SearchParticipants(searchText, filter, take, skip, excludeUserId: callerId) ,       
            SearchForSupportRequestsPage(callerId, searchText, filter, take, skip)
        };
        var results = await Task.WhenAll(tasks);
        // WhenAll keeps task order, so participant results come before support requests.
        return results.SelectMany(r => r);
    }
    
    private async Task<IEnumerable<ISearchResult>> SearchParticipants(
        string searchText,
        SearchFilter? searchFilter,
        int? take,
        int? skip,
        Guid? excludeUserId = null)
    {
        var include = searchFilter ?? (SearchFilter.Contact | SearchFilter.SuperUsers);
        
        var includeRegular = include.HasFlag(SearchFilter.Contact);
        var includeSuperUsers = include.HasFlag(SearchFilter.SuperUsers);
        
        ParticipantType? participantTypes = null;
        // Both flags pass null rather than one type, a single flag picks that type, and neither
        // flag returns empty without calling the external service.
        if(includeRegular && includeSuperUsers) {
            participantTypes = null;
        }
        else if(includeRegular) {
            participantTypes =  ParticipantType.Regular;
        }
        else if(includeSuperUsers) {
            participantTypes =  ParticipantType.SuperUser;
        }
        else {
            return Array.Empty<ISearchResult>();
        }
        var results = await externalParticipantSearchService.SearchParticipants(
            searchText, participantTypes, take ?? _defaultResultCount, skip, excludeUserId);
        
        return results.Select(r => r.ToContract());
    }

    private async Task<IEnumerable<ISearchResult>> SearchForSupportRequestsPage(
        Guid callerId, string searchText,
        SearchFilter? searchFilter, int? take, int? skip)
    {
        // SearchUserRooms takes only a count, so the page is built by fetching take plus skip
        // rooms and dropping the first skip.
        var offset = skip ?? 0;
        var results = await SearchForSupportRequests(callerId, searchText, searchFilter,
            (take ?? _defaultResultCount) + offset);
        return results.Skip(offset);
    }

    private async Task<IEnumerable<ISearchResult>> SearchForSupportRequests(
        Guid callerId, string searchText,
        SearchFilter? searchFilter, int? take)
    {
        var include = searchFilter ?? SearchFilter.Request;
        const SearchFilter requestCheck = SearchFilter.Request;
        if (!include.HasFlag(requestCheck))
        {
            return Array.Empty<ISearchResult>();
        }
        // Searches only the caller's assist rooms; each match becomes a result holding just its
        // room id.
        var results = await roomService.SearchUserRooms(callerId, searchText, 
            RoomType.AssistRoom, take ?? _defaultResultCount);
        return results.Select(r =>
            new SupportRequestSearch
            {
                RoomId = r
            });
    }
}
