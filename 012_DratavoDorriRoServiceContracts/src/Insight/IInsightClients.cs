using Dratavo.Api.Metadata;
using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Service.Contracts.Insight;

/// <summary>
/// The watchlists of the device analysis service, as other services read them (JSON as sent).
/// </summary>
[ServiceClient("deviceAnalysis")]
[RoutePrefix("watchlist")]
public interface IWatchlistService : IBasicConnection
{
    [HttpGet]
    [Route("config")]
    Task<string> GetConfig();

    [HttpGet]
    [Route("data")]
    Task<object> GetData(int watchlistId);
}

/// <summary>
/// The find-device reports of the device analysis service (JSON as sent).
/// </summary>
[ServiceClient("deviceAnalysis")]
[RoutePrefix("find-device")]
public interface IFindDeviceClient : IBasicConnection
{
    [HttpGet]
    [Route("email/history")]
    Task<string> GetEmailHistory();

    [HttpPost]
    [Route("email/history")]
    Task LogEmailHistory(int profileId, int riskType, DateTime sentTime);

    [HttpGet]
    [Route("report/{profileId}")]
    Task<string> GetProfileReport(int profileId, DateTime fromTime);
}

/// <summary>
/// The profiles of the device analysis service (JSON as sent).
/// </summary>
[ServiceClient("deviceAnalysis")]
[RoutePrefix("profiles")]
public interface IProfileClient : IBasicConnection
{
    [HttpGet]
    [Route("{profileTypeId}")]
    Task<string> GetConfig(int profileTypeId);
}

/// <summary>
/// The page data of the device analysis service (JSON as sent).
/// </summary>
[ServiceClient("deviceAnalysis")]
[RoutePrefix("pages")]
public interface IPagesService : IBasicConnection
{
    [HttpPost]
    [Route("{pageId}/data")]
    Task<string> GetPageData(string pageId, [FromBody] object dataRequest);
}
