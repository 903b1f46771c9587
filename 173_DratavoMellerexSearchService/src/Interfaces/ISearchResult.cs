/*
 * Marks a search hit with its kind. The attributes let System.Text.Json serialize each listed
 * concrete result's own properties through this interface.
 */
using Dratavo.DorriRo.LiveSupport.SearchService.Abstractions.Models;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LiveSupport.SearchService.Abstractions.Interfaces;

[JsonDerivedType(typeof(DeviceSearchResult))]
[JsonDerivedType(typeof(TechnicianSearchResult))]
[JsonDerivedType(typeof(SupportRequestSearch))]
public interface ISearchResult
{
    public SearchType SearchType { get; }
}
