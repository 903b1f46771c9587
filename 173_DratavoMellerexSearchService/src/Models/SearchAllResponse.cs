using System.Collections.Generic;
using Dratavo.Mellerex.SearchService.Interfaces;
using Dratavo.Mellerex.Share.Model.UniversalMessages;

namespace Dratavo.Mellerex.SearchService.Models;

public class SearchAllResponse : MellerexMessage
{
    public IEnumerable<ISearchResult>? SearchResults { get; set; }
}
