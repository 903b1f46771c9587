namespace Dratavo.Mellerex.SearchService.Models;

public enum SearchType
{
    Technician,
    Device,
    SupportRequest
}
