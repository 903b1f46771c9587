/*
 * Resets the watchlist task pool from the configurations that have an email configuration. Execute
 * applies to the watchlist service a help-desk token that holds the operating user's ID, the
 * standard name claim set to "Account", and SystemAdmin and Service claims. It then hands the
 * filtered array to the pool's ResetWatchlistTasks. An AggregateException from that step is
 * logged, sets Success false and is written into the result's Log text. The task never sets
 * Output.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using System.Text;

using log4net;

using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Insight;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;
using Dratavo.DorriRo.Service.Workflow.RestApi.Engine;
using Dratavo.DorriRo.Service.Workflow.RestApi.Providers;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    [WorkflowTaskSettings(OutputType = typeof(void))]
    public class RescheduleWatchlistTask : BaseWorkflowTask
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RescheduleWatchlistTask));

        public RescheduleWatchlistTask(IWatchlistService watchlistService, ClaimsIdentity identity,
            ITokenGenerator tokenGenerator, WatchlistTaskPoolProvider watchlistTaskPool) : base(identity, tokenGenerator)
        {
            WatchlistService = watchlistService;
            WatchlistTaskPool = watchlistTaskPool;
        }

        public Guid OperationUserId { get; set; }

        public IWatchlistService WatchlistService { get; }

        public WatchlistTaskPoolProvider WatchlistTaskPool { get; }

        public IWorkflowEngine Engine { get; }

        public WatchlistConfigModel[] Configuration { get; set; }

        public override IWorkflowTaskResult Execute()
        {
            Log.TraceBegin();

            var log = new StringBuilder();

            var result = new WorkflowTaskResult();

            var token = TokenGenerator.GenerateHelpDeskToken(Identity,
                new Claim("UserId", OperationUserId.ToString()),
                new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", "Account"),
                new Claim("SystemAdmin", "true"),
                new Claim("Service", "System"));

            WatchlistService.Connection.ApplyToken(token);

            try
            {
                // Configurations with a null EmailConfig are left out, so of three configs where
                // one lacks email settings, two reach the pool.
                var watchlistConfigs = Configuration.Where(config => config.EmailConfig != null).ToArray();
                WatchlistTaskPool.ResetWatchlistTasks(watchlistConfigs);
            }
            catch (AggregateException e)
            {
                Log.Error(e);
                // The message of the first RestRequestException inside the aggregate is preferred,
                // and the aggregate's own message is used when there is none.
                var innerEx = e.InnerExceptions.OfType<RestRequestException>().FirstOrDefault();
                result.Success = false;

                log.Append("Exception: ");
                // The entry reads "Exception: ", then the local time in invariant format, then the
                // message in brackets, and ends with a line break.
                log.Append(DateTime.Now.ToString(CultureInfo.InvariantCulture)).Append(" [");
                log.Append(innerEx != null ? innerEx.Message : e.Message);
                log.AppendLine("]");
            }

            // Log is set on every path and stays empty when the reset raised no
            // AggregateException.
            result.Log = log.ToString();

            Log.TraceEnd();

            return result;
        }
    }
}
