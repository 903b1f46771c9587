using log4net;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.Contracts.UserInfo;
using Dratavo.DorriRo.Service.Contracts.Watcher;
using Dratavo.DorriRo.Service.Workflow.RestApi.Exceptions;
using System.Security.Claims;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    /// <summary>
    /// Adds the To and CC recipients as ticket watchers, skipping anyone whose e-mail already
    /// belongs to a watcher.
    /// </summary>
    public class AddWatchersTask : BaseWorkflowTask
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(AddWatchersTask));
        public string TicketId { get; set; }
        public Guid OperationUserPublicId { get; set; }
        public IEnumerable<Guid> RecipientPublicIds { get; set; }
        public IEnumerable<Guid> RecipientCCPublicIds { get; set; }

        [WorkflowTaskSettings(Ignore = true)]
        public ITicketWatchersService TicketWatcherService { get; set; }

        [WorkflowTaskSettings(Ignore = true)]
        public IUserInfoService UserInfoService { get; set; }

        public AddWatchersTask(ITicketWatchersService ticketWatcherService, IUserInfoService userInfoService,
            ClaimsIdentity identity, ITokenGenerator tokenGenerator) : base(identity, tokenGenerator)
        {
            TicketWatcherService = ticketWatcherService;
            UserInfoService = userInfoService;
        }

        /// <summary>
        /// Produces no output; Success is always true unless an exception is thrown.
        /// </summary>
        public override IWorkflowTaskResult Execute()
        {
            _Logger.TraceBegin();

            if (string.IsNullOrWhiteSpace(TicketId))
            {
                throw new WorkflowParameterException("Ticket ID is a required parameter for this task");
            }

            var result = new WorkflowTaskResult { Success = true };

            var recipientIds = new List<Guid>();

            if (RecipientPublicIds != null)
            {
                recipientIds.AddRange(RecipientPublicIds);
            }

            if (RecipientCCPublicIds != null)
            {
                recipientIds.AddRange(RecipientCCPublicIds);
            }

            // With no recipients, no token is issued and no service is called.
            if (recipientIds.Count > 0)
            {
                var newToken = TokenGenerator
                    .GenerateHelpDeskToken(Identity, new Claim("UserId", OperationUserPublicId.ToString()));

                TicketWatcherService.Connection.ApplyToken(newToken);
                UserInfoService.Connection.ApplyToken(newToken);

                // Existing watchers are compared by e-mail rather than by id, so only users that
                // can be looked up by id count as already watching.
                var existingWatchers = TicketWatcherService.GetTicketWatchers(TicketId).Result.ToList();

                var existingUsers = existingWatchers.Any()
                    ? UserInfoService.SearchUserInfo(null,
                        existingWatchers.Select(s => s.UserInfoPublicId)).Result
                    : Enumerable.Empty<UserInfoModel>();

                // Case is ignored here, so addresses that differ only in case count as the same
                // watcher.
                var existingEmails = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var user in existingUsers)
                {
                    existingEmails.Add(user.Email);
                }

                // A user listed in both To and CC is added once, because of the set update below.
                var recipientUsers = UserInfoService.SearchUserInfo(null, recipientIds).Result;

                foreach (var user in recipientUsers)
                {
                    if (!existingEmails.Contains(user.Email))
                    {
                        var watcher = new WatcherModel
                        {
                            UserInfoPublicId = user.UserId,
                            ElementId = TicketId,
                            ElementType = "ticket"
                        };
                        // Mark as added to avoid duplicate additions within this task
                        existingEmails.Add(user.Email);
                        // Each watcher is added with a blocking call, one at a time, in
                        // search-result order.
                        TicketWatcherService.AddTicketWatcher(TicketId, watcher.UserInfoPublicId).Wait();
                    }
                }
            }

            _Logger.TraceEnd();
            return result;
        }
    }
}
