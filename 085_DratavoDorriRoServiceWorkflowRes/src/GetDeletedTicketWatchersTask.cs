/*
 * Collects the e-mail addresses to notify about a ticket: first the subscribed assignee and
 * reporter, then its watchers. The user who performed the operation is left out. A help-desk token
 * carrying that user's id is applied to both services before their calls, and each call blocks on
 * its result. The list is attached to the result before it is filled, so Success is true even when
 * it ends up empty.
 */
using System.Security.Claims;

using log4net;

using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.Contracts.UserInfo;
using Dratavo.DorriRo.Service.Workflow.RestApi.Exceptions;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    /// <summary>
    /// Task to obtain a list of watchers to notify from a ticket
    /// </summary>
    [WorkflowTaskSettings(OutputType = typeof(List<string>))]
    public class GetDeletedTicketWatchersTask : BaseWorkflowTask
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(GetDeletedTicketWatchersTask));

        /// <summary>
        /// Initializes a new instance of the <see cref="GetDeletedTicketWatchersTask"/> class.
        /// </summary>
        /// <param name="userInfoService">User Info service</param>
        /// <param name="watcherService">Watcher service</param>
        /// <param name="identity">Identity of the task runner</param>
        /// <param name="tokenGenerator">Token generator</param>
        public GetDeletedTicketWatchersTask(
            IUserInfoService userInfoService,
            ITicketWatchersService watcherService,
            ClaimsIdentity identity,
            ITokenGenerator tokenGenerator)
            : base(identity, tokenGenerator)
        {
            UserInfoService = userInfoService;
            WatcherService = watcherService;
        }

        /// <summary>
        /// Gets or sets the ticket or an ID that you want to use for watcher notification determination.
        /// </summary>
        public TicketModel? Ticket { get; set; }

        [WorkflowTaskSettings(Ignore = true)]
        public IUserInfoService UserInfoService { get; set; }
        [WorkflowTaskSettings(Ignore = true)]
        public ITicketWatchersService WatcherService { get; set; }
        public Guid OperationUserId { get; set; }
        /// <inheritdoc />
        public override IWorkflowTaskResult Execute()
        {
            Log.TraceBegin();

            // A missing ticket throws instead of returning a failed result.
            if (Ticket is null)
            {
                throw new WorkflowParameterException("Ticket is a required parameter for this task");
            }

            WorkflowTaskResult result = new WorkflowTaskResult { Success = true };
            List<string> subscribedEmails = new List<string>();
            // The list is attached by reference, so the entries added below are visible in the
            // output.
            result.Output = subscribedEmails;

            // The UserId claim carries the operating user into the token that the user info and
            // watcher calls run under.
            string userToken = TokenGenerator.GenerateHelpDeskToken(Identity,
                new Claim("UserId", OperationUserId.ToString())
            );
            UserInfoService.Connection.ApplyToken(userToken);

            // Only a set, subscribed assignee who is not the operating user is looked up.
            if (Ticket.AssigneeId.HasValue && Ticket.IsAssigneeSubscribed && Ticket.AssigneeId != OperationUserId)
            {
                UserInfoModel assigneeModel = UserInfoService.GetUserInfo(Ticket.AssigneeId.Value).Result;

                // Users without an address are skipped rather than adding a blank entry.
                if (!string.IsNullOrWhiteSpace(assigneeModel.Email))
                {
                    subscribedEmails.Add(assigneeModel.Email);
                }
            }

            if (Ticket.ReporterId.HasValue && Ticket.IsReporterSubscribed && Ticket.ReporterId != OperationUserId)
            {
                UserInfoModel reporterModel = UserInfoService.GetUserInfo(Ticket.ReporterId.Value).Result;

                if (!string.IsNullOrWhiteSpace(reporterModel.Email))
                {
                    subscribedEmails.Add(reporterModel.Email);
                }
            }

            // The same token is reapplied to the user info service and applied to the watcher
            // service before the watcher lookup.
            UserInfoService.Connection.ApplyToken(userToken);
            WatcherService.Connection.ApplyToken(userToken);
            IEnumerable<Contracts.Watcher.WatcherModel> watchers = WatcherService.GetTicketWatchers(Ticket.TicketId, "ticket").Result;

            // With no watchers, the user search is not called at all.
            if (watchers.Any())
            {
                // Watchers are resolved to user records in one search by their public ids.
                List<Guid> watcherUserInfoIds = watchers.Select(watcher => watcher.UserInfoPublicId).ToList();
                foreach (UserInfoModel user in UserInfoService.SearchUserInfo(userInfoIds: watcherUserInfoIds).Result)
                {
                    if (!string.IsNullOrWhiteSpace(user.Email))
                    {
                        // Duplicates of the assignee or reporter addresses are skipped and the
                        // operating user is excluded.
                        if (user.UserId != OperationUserId && !subscribedEmails.Contains(user.Email))
                        {
                            // The check uses List<string>.Contains, which is case-sensitive, so
                            // addresses that differ only in case both end up in the list.
                            subscribedEmails.Add(user.Email);
                        }
                    }
                }
            }
            Log.TraceEnd();
            return result;
        }
    }
}
