using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.Contracts.UserInfo;
using Dratavo.DorriRo.Service.Contracts.Watcher;
using Dratavo.DorriRo.Service.Workflow.RestApi.Exceptions;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    /// <summary>
    /// Output is the list of watcher e-mail addresses, empty when no watchers qualify; Success is
    /// always true unless an exception escapes.
    /// </summary>
    [WorkflowTaskSettings(OutputType = typeof(List<string>))]
    public class GetWatchersTask : BaseWorkflowTask
    {
        /// <summary>
        /// Field representing logging object.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(GetWatchersTask));

        public GetWatchersTask(ITicketWatchersService watcherService, IUserInfoService userInfoService, ClaimsIdentity identity, ITokenGenerator tokenGenerator) : base(identity, tokenGenerator)
        {
            WatcherService = watcherService;
            UserInfoService = userInfoService;
        }

        /// <summary>
        /// Gets or sets the Ticket.
        /// </summary>
        public TicketModel Ticket { get; set; }

        /// <summary>
        /// Gets or sets the ticket watcher service.
        /// </summary>
        [WorkflowTaskSettings(Ignore = true)]
        public ITicketWatchersService WatcherService { get; set; }

        /// <summary>
        /// Gets or sets the user info service.
        /// </summary>
        [WorkflowTaskSettings(Ignore = true)]
        public IUserInfoService UserInfoService { get; set; }

        /// <summary>
        /// Gets or sets the operation user ID.
        /// </summary>
        public Guid OperationUserId { get; set; }

        /// <summary>
        /// Gets or sets the watcher action.
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// Executes the specified workflow task instance.
        /// </summary>
        /// <returns>Result of workflow task (<see cref="IWorkflowTaskResult" />).</returns>
        public override IWorkflowTaskResult Execute()
        {
            Log.TraceBegin();

            // A missing ticket throws instead of failing the step.
            if (this.Ticket == null)
            {
                throw new WorkflowParameterException("Ticket is a required parameter for this task");
            }

            var result = new WorkflowTaskResult { Success = true };

            var emails = new List<string>();
            // The list is assigned before it is filled, so the result holds the same list as it
            // grows.
            result.Output = emails;

            // The same token, carrying the operation user, is applied to both services before
            // either is called.
            var token = TokenGenerator.GenerateHelpDeskToken(Identity, new Claim("UserId", OperationUserId.ToString()));

            UserInfoService.Connection.ApplyToken(token);
            WatcherService.Connection.ApplyToken(token);

            // Action is passed through unchanged, so the watchers returned depend on what the
            // service does with it, including null.
            var watchers = WatcherService.GetTicketWatchers(this.Ticket.TicketId, Action).Result;

            if (watchers.Any())
            {
                var watcherIDs = watchers.Select(watcher => watcher.UserInfoPublicId).ToList();

                var users = UserInfoService.SearchUserInfo(null, watcherIDs).Result;

                foreach (var user in users)
                {
                    // Users without an e-mail address are skipped because there is nothing to send
                    // to.
                    if (string.IsNullOrWhiteSpace(user.Email))
                    {
                        continue;
                    }

                    // Exclude the actor from the list of watchers
                    if (user.UserId != this.OperationUserId)
                    {
                        emails.Add(user.Email);
                    }
                }
            }

            Log.TraceEnd();

            return result;
        }
    }
}
