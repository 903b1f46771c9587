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
}
