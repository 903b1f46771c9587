using Dratavo.Api.Metadata;
using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Service.Contracts.Notification;

/// <summary>
/// The notification settings of the caller's group, as other services read them.
/// </summary>
[ServiceClient("notification")]
[RoutePrefix("")]
public interface INotificationService : IBasicConnection
{
    [HttpGet]
    [Route("{notificationName}")]
    Task<NotificationModel> GetNotificationAsync(string notificationName);

    [HttpGet]
    [Route("recipients")]
    Task<NotificationModel> GetNotificationRecipients();
}
