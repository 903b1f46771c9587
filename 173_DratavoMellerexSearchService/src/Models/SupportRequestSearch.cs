using System;
using Dratavo.Mellerex.SearchService.Interfaces;

namespace Dratavo.Mellerex.SearchService.Models;
public class SupportRequestSearch : ISearchResult
{
    public Guid RoomId { get; set; }

    public SearchType SearchType => SearchType.SupportRequest;
}
