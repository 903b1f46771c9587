using Dratavo.Mellerex.SearchService.Interfaces;
using Dratavo.Mellerex.Share.Model.Users;

namespace Dratavo.Mellerex.SearchService.Models;

public class TechnicianSearchResult : TechnicianUserEntity, ISearchResult
{
    public SearchType SearchType => SearchType.Technician;
}
