/*
 * A support request hit that carries only its room id and always reports the SupportRequest kind.
 */
using System;
using Dratavo.DorriRo.LiveSupport.SearchService.Abstractions.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.SearchService.Abstractions.Models;
public class SupportRequestSearch : ISearchResult
{
    public Guid RoomId { get; set; }

    public SearchType SearchType => SearchType.SupportRequest;
}
