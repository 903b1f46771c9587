/*
 * Runs one search across two sources in parallel and joins both lists: participants come from the
 * external participant search, and the caller's support rooms come from the room service. The
 * nullable filter flags choose which sources run, and a null filter runs all of them. take
 * defaults to 10 and skip to 0, and both apply to each source separately, so the merged result can
 * hold more than take items.
 */
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Services;
using Dratavo.DorriRo.LiveSupport.SearchService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.SearchService.Abstractions.Models;
using Dratavo.DorriRo.LiveSupport.SearchService.Abstractions.Utils;
using Dratavo.DorriRo.LiveSupport.Share.Model.Room;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Search;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;

namespace Dratavo.DorriRo.LiveSupport.SearchService.Implementation.Services;

internal class SearchService : ISearchService
{
    private readonly IExternalParticipantSearchService externalParticipantSearchService;
    private readonly IRoomService roomService;
    private readonly int defaultTake;

    public SearchService(IExternalParticipantSearchService externalParticipantSearchService, IRoomService roomService)
    {
        this.externalParticipantSearchService = externalParticipantSearchService;
        this.roomService = roomService;
        this.defaultTake = 10;
    }

    private async Task<IEnumerable<ISearchResult>> SearchUserOrDevice(string searchText, SearchFilter? filter, int? take, int? skip, Guid? excludeUserId = null)
    {
        var searchFilter = filter ?? SearchFilter.Users | SearchFilter.Devices;

        var isSearchDevices = searchFilter.HasFlag(SearchFilter.Devices);
        var isSearchUsers = searchFilter.HasFlag(SearchFilter.Users);

        ParticipantType? participantType = null;
        // Both flags pass no participant type, Devices alone maps to Host and Users alone maps to
        // Agent. A filter with neither flag, such as SupportRequest alone, returns empty without
        // calling the participant search.
        if (isSearchDevices && isSearchUsers)
        {
            participantType = null;
        }else if (isSearchDevices)
        {
            participantType = ParticipantType.Host;
        }else if (isSearchUsers)
        {
            participantType = ParticipantType.Agent;
        }
        else
        {
            return Array.Empty<ISearchResult>();
        }

        var participants = await this.externalParticipantSearchService.SearchParticipants(
            searchText,
            participantType,
            take ?? this.defaultTake,
            skip, excludeUserId
        );


        // Select is deferred, so ToContract runs only when the caller enumerates the results.
        return participants.Select(r => r.ToContract());
    }

    private async Task<IEnumerable<ISearchResult>> SearchSupportRequest(Guid callerId, string searchText, SearchFilter? searchFilter, int? take, int? skip)
    {

        // A null filter counts as SupportRequest, so an unfiltered search includes rooms.
        var searchFilterFlag = searchFilter ?? SearchFilter.SupportRequest;

        if(!searchFilterFlag.HasFlag(SearchFilter.SupportRequest))
        {
            return Array.Empty<ISearchResult>();
        }

        // The room search has no skip, so skip + take rooms are fetched and the first skip dropped.
        var supportRequests = await this.roomService.SearchUserRooms(callerId, searchText, RoomType.SupportRoom, (take ?? this.defaultTake) + (skip ?? 0));

        // Example: take 10 and skip 20 request 30 rooms, drop the first 20 and map up to 10 room
        // IDs to results.
        return supportRequests.Skip(skip ?? 0).Select(r=>new SupportRequestSearch
        {
            RoomId = r
        });
    }

    public async Task<IEnumerable<ISearchResult>> Search(Guid callerId, string searchText, SearchFilter? filter, int? take, int? skip)
    {
        // Both searches start before either is awaited. Awaiting WhenAll rethrows if either fails,
        // so one failing source fails the whole search. Results keep task order, with participants
        // first and then support requests.
        var result = await Task.WhenAll(new List<Task<IEnumerable<ISearchResult>>>()
        {
            this.SearchUserOrDevice(searchText, filter, take, skip, callerId),
            this.SearchSupportRequest(callerId, searchText, filter, take, skip)
        });

        return result.SelectMany(r=>r);
    }
}
