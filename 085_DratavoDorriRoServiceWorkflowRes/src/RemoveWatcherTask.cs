/*
 * Removes a user from a ticket's watchers. Execute requires TicketId and only acts when
 * UserInfoPublicId has a value. It then applies a help-desk token to the watcher service and
 * removes a watcher built from that user, the ticket ID and the element type "ticket". Without a
 * user ID, the task still reports success and makes no call.
 */
using System;

using log4net;

using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Extensions;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Watcher;
using Dratavo.DorriRo.Service.Workflow.RestApi.Exceptions;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    public class RemoveWatcherTask : BaseWorkflowTask
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RemoveWatcherTask));

        public RemoveWatcherTask(IWatcherService watcherService, System.Security.Claims.ClaimsIdentity identity, ITokenGenerator tokenGenerator) : base(identity, tokenGenerator)
        {
            WatcherService = watcherService;
        }

        public string TicketId { get; set; }

        public Guid? UserInfoPublicId { get; set; }

        [WorkflowTaskSettings(Ignore = true)]
        public IWatcherService WatcherService { get; set; }

        public override IWorkflowTaskResult Execute()
        {
            Log.TraceBegin();

            if (string.IsNullOrWhiteSpace(TicketId))
            {
                throw new WorkflowParameterException("Ticket ID is a required parameter for this task");
            }

            var wfResult = new WorkflowTaskResult();

            // Success is set before the removal, so a failing remove call throws out of Execute
            // instead of returning false.
            wfResult.Success = true;

            if (UserInfoPublicId.HasValue)
            {
                var token = TokenGenerator.GenerateHelpDeskToken(Identity);
                WatcherService.Connection.ApplyToken(token);

                var watcherModel = new WatcherModel() { UserInfoPublicId = UserInfoPublicId.Value, ElementId = TicketId, ElementType = "ticket" };

                // Wait blocks until the removal finishes, so the task does not return before it
                // completes.
                WatcherService.RemoveWatcher(watcherModel).Wait();
            }

            Log.TraceEnd();

            return wfResult;
        }
    }
}
