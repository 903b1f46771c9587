/*
 * A message carrying a possibly null, mixed list of hits. Each element serializes with its
 * concrete type's properties, through the interface's registrations.
 */
using System.Collections.Generic;
using Dratavo.DorriRo.LiveSupport.SearchService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;

namespace Dratavo.DorriRo.LiveSupport.SearchService.Abstractions.Models;

public class SearchAllResponse : MellerexMessage
{
    public IEnumerable<ISearchResult>? SearchResults { get; set; }
}
