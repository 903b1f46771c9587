/*
 * A device search hit: all the device user data, tagged with a fixed Device kind for result lists.
 */
using Dratavo.DorriRo.LiveSupport.SearchService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;

namespace Dratavo.DorriRo.LiveSupport.SearchService.Abstractions.Models;

public class DeviceSearchResult : DeviceUserEntity, ISearchResult
{
    public SearchType SearchType => SearchType.Device;
}
