/*
 * Lets a workflow continue only when a named notification is enabled for a group. Execute builds a
 * copy of the caller's identity and replaces its GroupId claim with the task's GroupId. It also
 * adds SystemAdmin and RequestGroupId claims, turns the identity into a help-desk token, and
 * applies that token and a group header to the notification service before fetching
 * NotificationName. An enabled notification gives Success true with the notification as Output. A
 * missing or disabled one gives Success false and a debug message.
 */
using System.Globalization;
using System.Security.Claims;

using log4net;

using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Notification;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    [WorkflowTaskSettings(OutputType = typeof(NotificationModel))]
    public class IsWorkflowNotificationEnabledTask : BaseWorkflowTask
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(IsWorkflowNotificationEnabledTask));

        private readonly INotificationService m_notificationService;

        public IsWorkflowNotificationEnabledTask(INotificationService notificationService, ClaimsIdentity identity,
            ITokenGenerator tokenGenerator)
            : base(identity, tokenGenerator)
        {
            m_notificationService = notificationService;
        }

        public int GroupId { get; set; }

        public string NotificationName { get; set; }

        public override IWorkflowTaskResult Execute()
        {
            Log.TraceBegin();

            var result = new WorkflowTaskResult();

            // Working on a copy keeps the claims added below out of the task's own Identity.
            var notificationTokenIdentity = new ClaimsIdentity(Identity);
            var existingGroupIdClaim = notificationTokenIdentity.FindFirst("GroupId");
            // Only the first GroupId claim found is removed before the new one is added, so with
            // GroupId 42 the copy carries a GroupId claim of "42".
            if (existingGroupIdClaim != null) notificationTokenIdentity.RemoveClaim(existingGroupIdClaim);
            notificationTokenIdentity.AddClaim(new Claim("SystemAdmin", "true"));
            // The invariant culture keeps locale formatting out of the number.
            notificationTokenIdentity.AddClaim(new Claim("RequestGroupId", GroupId.ToString(CultureInfo.InvariantCulture)));
            notificationTokenIdentity.AddClaim(new Claim("GroupId", GroupId.ToString(CultureInfo.InvariantCulture)));

            var token = TokenGenerator.GenerateHelpDeskToken(notificationTokenIdentity);
            m_notificationService.Connection.ApplyToken(token);
            m_notificationService.Connection.ApplyGroupHeader(GroupId);

            var notification = m_notificationService.GetNotificationAsync(NotificationName).Result;
            if (notification != null && notification.IsEnabled)
            {
                result.Success = true;
                result.Output = notification;
            }
            else
            {
                result.Success = false;
                Log.DebugFormat("The notification: {0} is disabled.  Terminating workflow.", NotificationName);
            }

            Log.TraceEnd();

            return result;
        }
    }
}
