/*
 * Decides whether the user named by UserPublicId already watches the ticket TicketId. Execute
 * first looks up that user with a help-desk token. It then switches the watcher service to a token
 * that carries the user's UserId claim, loads the ticket's watchers, and searches user records by
 * the user's email. Success is true only when some watcher's UserInfoPublicId equals the UserId of
 * a user found by that email search. If the user is missing or there is no overlap, Success stays
 * false, and the task never sets Output.
 */
using System;
using System.Linq;
using System.Security.Claims;

using log4net;

using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Extensions;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.Contracts.UserInfo;
using Dratavo.DorriRo.Service.Contracts.Watcher;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    public class IsSenderAnExistingWatcherTask : BaseWorkflowTask
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(IsSenderAnExistingWatcherTask));

        public IsSenderAnExistingWatcherTask(ITicketWatchersService watcherService, IUserInfoService userInfoService,
            ClaimsIdentity identity, ITokenGenerator tokenGenerator)
            : base(identity, tokenGenerator)
        {
            WatcherService = watcherService;
            UserInfoService = userInfoService;
        }

        public Guid UserPublicId { get; set; }

        [WorkflowTaskSettings(Ignore = true)]
        public IUserInfoService UserInfoService { get; set; }

        [WorkflowTaskSettings(Ignore = true)]
        public ITicketWatchersService WatcherService { get; set; }

        public string TicketId { get; set; }

        public override IWorkflowTaskResult Execute()
        {
            Log.TraceBegin();

            // Success starts false, so every path that does not find a match reports failure.
            var result = new WorkflowTaskResult() { Success = false };

            var token = TokenGenerator.GenerateHelpDeskToken(Identity);
            UserInfoService.Connection.ApplyToken(token);

            // get initial user object
            var user = UserInfoService.GetUserInfo(UserPublicId).Result;

            if (user != null)
            {
                // The watcher call needs a token that also names the looked-up user, so it gets
                // its own token instead of reusing the one applied to the user-info service.
                var customToken = TokenGenerator.GenerateHelpDeskToken(Identity, new Claim("UserId", user.UserId.ToString()));
                WatcherService.Connection.ApplyToken(customToken);

                var watchers = WatcherService.GetTicketWatchers(TicketId, null).Result;

                // The email search can return more than one user record, and a watcher matching
                // any of them counts as a match.
                var usersMatchingEmail =
                    UserInfoService.SearchUserInfo(user.Email, null, null, null, true, null, null, false, true, null, false, true, 0, true).Result;

                if (watchers.Any(w => usersMatchingEmail.Any(u => u.UserId == w.UserInfoPublicId)))
                {
                    result.Success = true;
                }
            }

            Log.TraceEnd();

            return result;
        }
    }
}
