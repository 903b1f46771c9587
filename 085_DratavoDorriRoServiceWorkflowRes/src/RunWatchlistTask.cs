/*
 * Runs one configured watchlist as a workflow step. It issues a system-admin help-desk token that
 * carries OperationUserId, applies that token to the watchlist service connection, and then
 * fetches the watchlist data synchronously. The fetched value becomes the task output only when it
 * is non-empty and not the literal "{}". Otherwise Success is false, and on a request failure Log
 * holds a timestamped error line.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using log4net;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Insight;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;
using System.Security.Claims;
using Dratavo.DorriRo.Service.Contracts.Reports;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    [WorkflowTaskSettings(OutputType = typeof(object))]
    public class RunWatchlistTask : BaseWorkflowTask
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(RunWatchlistTask));
        public RunWatchlistTask(IWatchlistService watchlistService, ClaimsIdentity identity, ITokenGenerator tokenGenerator) : base(identity, tokenGenerator)
        {
            WatchlistService = watchlistService;
        }

        public Guid OperationUserId { get; set; }
        public IWatchlistService WatchlistService { get; }

        public WatchlistEmailConfigSchedule WatchlistConfig { get; set; }

        public override IWorkflowTaskResult Execute()
        {
            Logger.TraceBegin();
            var log = new StringBuilder();
            var result = new WorkflowTaskResult();
            // The token carries the operation user's id plus name, system-admin and service
            // claims, and it must be applied before GetData so the request runs with those claims.
            var adminToken = TokenGenerator.GenerateHelpDeskToken(Identity,
                   new Claim("UserId", OperationUserId.ToString()),
                   new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", "Account"),
                   new Claim("SystemAdmin", "true"),
                   new Claim("Service", "System"));
            WatchlistService.Connection.ApplyToken(adminToken);
            dynamic output = null;
            try
            {
                // A schedule with no watchlist id is logged and skipped rather than fetched, and
                // the int cast below depends on this check.
                if (WatchlistConfig.WatchlistId != null)
                {
                    // Blocking on Result wraps any request failure in an AggregateException, which
                    // is why the catch below targets that type.
                    output = WatchlistService.GetData((int)WatchlistConfig.WatchlistId).Result;
                    if (output.ToString() == "{}")
                    {
                        result.Success = false;
                    }
                }
                else
                {
                    Logger.Info("watchlist skipped; no id for " +WatchlistConfig.WatchlistName);
                    result.Success = false;
                }
            }
            catch (AggregateException ex)
            {
                Logger.Error(ex);
                // Prefers the message of the first RestRequestException inside the aggregate and
                // falls back to the aggregate's own message when there is none.
                var rrex = ex.InnerExceptions.OfType<RestRequestException>().FirstOrDefault();
                result.Success = false;
                log.Append("RunReportTask Exception: ");
                log.Append(DateTime.Now.ToString(CultureInfo.InvariantCulture)).Append(" [");
                log.Append(rrex?.Message ?? ex.Message);
                log.AppendLine("]");
            }
            result.Log = log.ToString();
            // Any non-empty output other than a "{}" result sets Success to true; exceptions other
            // than AggregateException propagate to the caller.
            if (!string.IsNullOrEmpty(output?.ToString()) && output.ToString() != "{}")
            {
                result.Success = true;
                result.Output = output;
            }
            Logger.TraceEnd();
            return result;
        }
    }
}
