using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Search;

namespace Dratavo.DorriRo.LiveSupport.SearchService.Abstractions.Interfaces;

public interface ISearchService
{
    /// <summary>
    /// Search
    /// </summary>
    /// <param name="callerId">User Id getting the search results</param>
    /// <param name="searchText">Search text</param>
    /// <param name="filter">filter</param>
    /// <param name="take">No of items return</param>
    /// <param name="skip">No of items to skip</param>
    Task<IEnumerable<ISearchResult>> Search(Guid callerId, string searchText, SearchFilter? filter, int? take, int? skip);
}
