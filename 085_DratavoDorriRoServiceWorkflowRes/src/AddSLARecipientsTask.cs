/*
 * Builds a list of e-mail addresses from the incoming watch list plus the e-mail of each user the
 * notification service returns as a recipient. Before any call, it creates a help-desk token
 * carrying the operation user's id and applies it to both service connections. It also sets the
 * group header on the notification connection, so both lookups run as that user within that group.
 * Recipient ids are resolved to user records through the user info service, and the combined list
 * is the task's output.
 */
using log4net;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.RestApi.Models;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Notification;
using Dratavo.DorriRo.Service.Contracts.UserInfo;
using System.Security.Claims;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    [WorkflowTaskSettings(OutputType = typeof(List<string>))]
    public class AddSLARecipientsTask : BaseWorkflowTask
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(AddSLARecipientsTask));

        public AddSLARecipientsTask(IUserInfoService userInfoService, INotificationService notificationService,
            ClaimsIdentity identity, ITokenGenerator tokenGenerator) : base(identity, tokenGenerator)
        {
            UserInfoService = userInfoService;
            NotificationService = notificationService;
        }

        public OperationMessageContent<Newtonsoft.Json.Linq.JObject> MessageContent { get; set; }

        [WorkflowTaskSettings(Ignore = true)]
        public IUserInfoService UserInfoService { get; set; }

        [WorkflowTaskSettings(Ignore = true)]
        public INotificationService NotificationService { get; set; }

        public IEnumerable<string> WatchList { get; set; }

        public Guid OperationUserId { get; set; }

        public int GroupId { get; set; }

        public override IWorkflowTaskResult Execute()
        {
            _Logger.TraceBegin();

            // Copying into a new list leaves the caller's WatchList unchanged, and a null
            // WatchList simply starts the list empty.
            var watchList = new List<string>();

            if (WatchList != null)
            {
                watchList.AddRange(WatchList);
            }

            // Output already points at the same list, so addresses added below appear in the
            // result even before it is reassigned.
            var result = new WorkflowTaskResult { Success = true, Output = watchList };

            var newToken = TokenGenerator.GenerateHelpDeskToken(Identity,
                new Claim("UserId", OperationUserId.ToString()));

            UserInfoService.Connection.ApplyToken(newToken);
            NotificationService.Connection.ApplyToken(newToken);
            NotificationService.Connection.ApplyGroupHeader(GroupId);

            // .Result blocks until the call completes; a failed call surfaces as an
            // AggregateException, which this method does not catch.
            var response = NotificationService.GetNotificationRecipients().Result;

            var recipients = response.Recipients;

            if (recipients.Any())
            {
                // Recipients without a public id are dropped, so ids [A, null, B] become [A, B]
                // before the search.
                var userIds = recipients
                    .Select(watcher => watcher.UserInfoPublicId)
                    .Where(id => id != null)
                    .Select(id => id.Value).ToList();

                var searchResult = UserInfoService.SearchUserInfo(null, userIds).Result;

                foreach (var user in searchResult)
                {
                    // The duplicate check uses List.Contains with default string equality, so it
                    // is case-sensitive.
                    if (user.UserId != Guid.Empty && user.Email != null && !watchList.Contains(user.Email))
                    {
                        watchList.Add(user.Email);
                    }
                }

                result.Output = watchList;
            }

            _Logger.TraceEnd();

            return result;
        }
    }
}
