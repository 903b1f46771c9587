/*
 * Stops the sender of a message from watching a ticket. It searches user info by the From address,
 * keeps only users whose email equals From ignoring case, and removes each of them as a watcher of
 * TicketId. The search runs under a help-desk token from the task identity, while each removal
 * gets its own token carrying that user's UserId claim. Failed removals are logged and skipped, so
 * the task returns Success true even when no user matches or every removal fails.
 */
using System.Globalization;
using log4net;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.Contracts.UserInfo;
using Dratavo.DorriRo.Service.Contracts.Watcher;
using Dratavo.DorriRo.Service.Workflow.RestApi.Exceptions;
using System.Security.Claims;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    public class UnsubscribeWatcherTask : BaseWorkflowTask
    {
        static readonly ILog log = LogManager.GetLogger(typeof(UnsubscribeWatcherTask));

        public UnsubscribeWatcherTask(ITicketWatchersService ticketWatchersService, IUserInfoService userInfoService, ITicketService ticketService, ClaimsIdentity identity, ITokenGenerator tokenGenerator) : base(identity, tokenGenerator)
        {
            this.UserInfoService = userInfoService;
            this.TicketWatchersService = ticketWatchersService;
            this.TicketService = ticketService;
        }

        public string TicketId { get; set; }

        public string From { get; set; }

        [WorkflowTaskSettings(Ignore = true)]
        public ITicketWatchersService TicketWatchersService { get; set; }

        [WorkflowTaskSettings(Ignore = true)]
        public ITicketService TicketService { get; set; }

        [WorkflowTaskSettings(Ignore = true)]
        public IUserInfoService UserInfoService { get; set; }

        public override IWorkflowTaskResult Execute()
        {
            log.TraceBegin();

            // Both parameters are required, and a missing one throws before any service call.
            if (string.IsNullOrWhiteSpace(TicketId))
            {
                throw new WorkflowParameterException("Ticket ID is a required parameter for this task");
            }
            if (string.IsNullOrWhiteSpace(From))
            {
                throw new WorkflowParameterException("From is a required parameter for this task");
            }

            var result = new WorkflowTaskResult() { Success = true };


            var token = TokenGenerator.GenerateHelpDeskToken(Identity);
            UserInfoService.Connection.ApplyToken(token);
            TicketService.Connection.ApplyToken(token);

            // The search results are filtered again below, so only exact address matches are
            // unsubscribed.
            List<UserInfoModel> users = UserInfoService.SearchUserInfo(From, null, null, null, true, null, null, false, true, null, false, true, 0, true).Result;
            foreach (var user in users)
            {
                if (user.Email.ToLower(CultureInfo.CurrentCulture) == From.ToLower(CultureInfo.CurrentCulture))
                {
                    var watcher = new WatcherModel
                    {
                        UserInfoPublicId = user.UserId,
                        ElementId = TicketId,
                        ElementType = "ticket"
                    };

                    try
                    {

                        // The watcher service connection gets a new token for each user, so each
                        // removal runs as the user being removed.
                        string updatedToken = TokenGenerator.GenerateHelpDeskToken(Identity, new Claim("UserId", user.UserId.ToString()));
                        TicketWatchersService.Connection.ApplyToken(updatedToken);
                        // Wait turns a failed call into an AggregateException, which the catch
                        // logs; other exception types end Execute.
                        TicketWatchersService.RemoveTicketWatcher(TicketId, watcher.UserInfoPublicId).Wait();
                    }
                    catch (AggregateException ex)
                    {
                        log.Error("Failed to remove watcher", ex);
                    }
                }
            }

            log.TraceEnd();
            return result;
        }
    }
}
