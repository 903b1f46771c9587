using Dratavo.Api.Metadata;
using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Service.Contracts.UserInfo;

[ServiceClient("userinfo")]
[RoutePrefix("")]
public interface IUserInfoService : IBasicConnection
{
    [HttpGet]
    [Route("{userId}")]
    Task<UserInfoModel> GetUserInfo(Guid userId);

    [HttpGet]
    [Route("anonymous")]
    Task<UserInfoModel> GetAnonymousUser();

    [HttpGet]
    [Route("current")]
    Task<UserInfoModel> GetCurrentUser();

    [HttpGet]
    [Route("search")]
    Task<List<UserInfoModel>> SearchUserInfo(string searchString = null, IEnumerable<Guid> userInfoIds = null, string firstName = null,
        string lastName = null, bool includeLdap = false, string groupName = null, string order = null, bool includeDisabled = false,
        bool includeLocal = true, string fields = null, bool includeAnonymous = false, bool includeManual = true, int take = 0,
        bool exactMatch = false);
}
