using Dratavo.Mellerex.SearchService.Interfaces;
using Dratavo.Mellerex.Share.Model.Users;

namespace Dratavo.Mellerex.SearchService.Models;

public class DeviceSearchResult : DeviceUserEntity, ISearchResult
{
    public SearchType SearchType => SearchType.Device;
}
