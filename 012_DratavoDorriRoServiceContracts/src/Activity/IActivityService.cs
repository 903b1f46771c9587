using Dratavo.Api.Metadata;
using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Service.Contracts.Activity;

/// <summary>
/// The attachment downloads of the activity service, as other services call them.
/// </summary>
[ServiceClient("activity")]
[RoutePrefix("")]
public interface IAttachmentActivityService : IBasicConnection
{
    [HttpPost]
    [Route("{activityId}/createDownload")]
    Task<string> CreateDownload(int activityId, [FromBody] AttachmentActivityModel attachment, bool isSigned, string deviceId, bool isAssumeRole);
}

/// <summary>
/// The activity service's activities, as other services call them.
/// </summary>
[ServiceClient("activity")]
[RoutePrefix("")]
public interface IActivityService : IAttachmentActivityService
{
    [HttpGet]
    [Route("{activityId}")]
    Task<ActivityModel> GetActivity(int activityId);

    [HttpGet]
    [Route("{activityId}/children/{childActivityId}")]
    Task<ActivityModel> GetChildActivity(int activityId, int childActivityId);

    [HttpDelete]
    [Route("{activityId}")]
    Task DeleteActivity(int activityId);

    [HttpGet]
    [Route("standaloneRc")]
    Task<ActivityModel> GetStandaloneRCActivity();
}
