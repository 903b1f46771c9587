/*
 * Runs a scheduled import for one collected day across every Mc connection. Execute asks the data
 * provider for the day, applies a fresh token to the connections service and fetches the
 * connections. Between the whole-run hooks PreDataTransfer and PostDataTransfer, it calls
 * PreConnectionTransfer, the subclass's TransferData and PostConnectionTransfer for each
 * connection in turn. The fetch and the per-connection steps are waited on synchronously. Any
 * exception is logged and rethrown, which ends the run for the remaining connections.
 */
using System;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using FluentScheduler;
using log4net;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Account;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Providers;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.ScheduledJobs
{
    public abstract class BaseDeviceImportTask : IJob
    {
        protected abstract string TaskName { get; }
        protected abstract Task TransferData(McConnectionModel mcConnection, DateTime day);
        protected IMcConnectionsService McConnectionsService { get; }
        protected IDeviceService DeviceService { get; }
        protected ITokenGenerator TokenGenerator { get; }
        protected IBatchImportDataProvider DataProvider { get; }

        /// <summary>
        /// One logger, named after the base class, is shared by all subclasses.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(BaseDeviceImportTask));

        protected BaseDeviceImportTask(
            IMcConnectionsService mcConnectionsService, IDeviceService deviceService,
            ITokenGenerator tokenGenerator, IBatchImportDataProvider dataProvider
        )
        {
            // Each dependency is required; null throws ArgumentNullException.
            McConnectionsService = mcConnectionsService ?? throw new ArgumentNullException(nameof(mcConnectionsService));
            DeviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            TokenGenerator = tokenGenerator ?? throw new ArgumentNullException(nameof(tokenGenerator));
            DataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
        }

        public void Execute()
        {
            try
            {
                var day = DataProvider.GetBatchCollectedDate();
                Log.InfoFormat("{0} starting for Day {1}", TaskName, day);
                // The token is applied to the service's connection before GetMcConnections is
                // called.
                ApplyNewToken(McConnectionsService.Connection);
                var mcConnections = McConnectionsService.GetMcConnections().GetAwaiter().GetResult();

                PreDataTransfer(day);

                foreach (var mcConnection in mcConnections)
                {
                    Log.DebugFormat("Processing connection {0}", mcConnection.Id);
                    // For each connection the three steps run strictly in order, each finishing
                    // before the next starts; GetResult rethrows the original exception rather
                    // than an AggregateException.
                    PreConnectionTransfer(mcConnection, day).GetAwaiter().GetResult();
                    TransferData(mcConnection, day).GetAwaiter().GetResult();
                    PostConnectionTransfer(mcConnection, day).GetAwaiter().GetResult();
                }

                PostDataTransfer(day);

                Log.InfoFormat("{0} executed successfully for Day {1}", TaskName, day);
            }
            catch (Exception ex)
            {
                // Rethrowing after logging lets the caller see the failure too.
                Log.Error(TaskName + " execution failed", ex);
                throw;
            }
        }

        /// <summary>
        /// Builds an identity named after TaskName with a Service claim of Device and a UserId
        /// claim, has the token generator issue a help-desk token for it, and applies that token to
        /// the given connection.
        /// </summary>
        protected void ApplyNewToken(IRestApiConnection connection)
        {
            // create a new ClaimsIdentity with a GenericIdentity associated with the task. 
            var claimsIdentity = new ClaimsIdentity(new GenericIdentity(TaskName));
            claimsIdentity.AddClaim(new Claim("Service", "Device"));
            claimsIdentity.AddClaim(new Claim("UserId", Guid.Empty.ToString()));

            // generate a new token using the claims identity.
            var token = TokenGenerator.GenerateHelpDeskToken(claimsIdentity);

            connection.ApplyToken(token);
        }

        /// <summary>
        /// The four hooks do nothing by default; subclasses override only those they need.
        /// </summary>
        protected virtual Task PreDataTransfer(DateTime day)
        {
            return Task.CompletedTask;
        }

        protected virtual Task PreConnectionTransfer(McConnectionModel mcConnection, DateTime day)
        {
            return Task.CompletedTask;
        }

        protected virtual Task PostDataTransfer(DateTime day)
        {
            return Task.CompletedTask;
        }

        protected virtual Task PostConnectionTransfer(McConnectionModel mcConnection, DateTime day)
        {
            return Task.CompletedTask;
        }
    }
}
