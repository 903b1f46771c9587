using Dratavo.Mellerex.SearchService.Models;
using System.Text.Json.Serialization;

namespace Dratavo.Mellerex.SearchService.Interfaces;

[JsonDerivedType(typeof(DeviceSearchResult))]
[JsonDerivedType(typeof(TechnicianSearchResult))]
[JsonDerivedType(typeof(SupportRequestSearch))]
public interface ISearchResult
{
    public SearchType SearchType { get; }
}
