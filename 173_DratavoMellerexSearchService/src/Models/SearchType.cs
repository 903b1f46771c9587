/*
 * The three kinds of hit a search result can report.
 */
namespace Dratavo.DorriRo.LiveSupport.SearchService.Abstractions.Models;

public enum SearchType
{
    Technician,
    Device,
    SupportRequest
}
