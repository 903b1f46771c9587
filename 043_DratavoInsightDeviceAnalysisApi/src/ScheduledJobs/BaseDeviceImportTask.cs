/*
 * Base for scheduled import jobs that move data for one collection day from each connection the
 * connections service returns. Execute reads the day from the batch data provider and gives the
 * shared connection a fresh service token. It then fetches the connection list and runs a
 * pre-step, then for each connection a pre-transfer, TransferData and a post-transfer, then a
 * post-step. Subclasses supply TaskName and TransferData and may override the four hooks, which do
 * nothing by default. Async work is blocked on synchronously, so connections are handled one at a
 * time in list order.
 */
using System;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using FluentScheduler;
using log4net;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Service.Contracts.Account;
using Dratavo.HelpDesk.Service.Contracts.Device;
using Dratavo.Insight.DeviceAnalysis.Api.Providers;
using Dratavo.Insight.DeviceAnalysis.Core.Providers;
using Dratavo.DorriRo.Framework.MobiControl.Model;

namespace Dratavo.Insight.DeviceAnalysis.Api.ScheduledJobs
{
    public abstract class BaseDeviceImportTask : IJob
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(BaseDeviceImportTask));

        /// <summary>
        /// All four dependencies are required, so a null one throws ArgumentNullException when the
        /// task is built rather than failing inside a scheduled run.
        /// </summary>
        protected BaseDeviceImportTask(IMcConnectionsService mcConnectionsService, IDeviceService deviceService, ITokenGenerator tokenGenerator, IBatchImportDataProvider dataProvider)
        {
            McConnectionsService = mcConnectionsService ?? throw new ArgumentNullException(nameof(mcConnectionsService));
            DeviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            TokenGenerator = tokenGenerator ?? throw new ArgumentNullException(nameof(tokenGenerator));
            DataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
        }

        protected IMcConnectionsService McConnectionsService { get; }

        protected IDeviceService DeviceService { get; }

        protected ITokenGenerator TokenGenerator { get; }

        protected IBatchImportDataProvider DataProvider { get; }

        protected abstract string TaskName { get; }

        public void Execute()
        {
            try
            {
                var day = DataProvider.GetBatchCollectedDate();

                Log.InfoFormat("{0} starting for Day {1}", TaskName, day);

                // The token is applied before any call through the connections service, so the
                // connection list is fetched under this task's identity.
                ApplyNewToken(McConnectionsService.Connection);

                var connections = McConnectionsService.GetMcConnections().GetAwaiter().GetResult();

                PreDataTransfer(day);

                foreach (var connection in connections)
                {
                    Log.DebugFormat("Processing connection {0}", connection.Id);

                    // One connection's hooks and transfer finish before the next connection
                    // starts, and an exception in any of them stops the loop for the remaining
                    // connections.
                    PreConnectionTransfer(connection, day).GetAwaiter().GetResult();

                    TransferData(connection, day).GetAwaiter().GetResult();

                    PostConnectionTransfer(connection, day).GetAwaiter().GetResult();
                }

                PostDataTransfer(day);

                Log.InfoFormat("{0} executed successfully for Day {1}", TaskName, day);
            }
            catch (Exception exception)
            {
                Log.Error(TaskName + " execution failed", exception);
                // The exception is rethrown after logging so the caller also sees it, and no later
                // step runs.
                throw;
            }
        }

        /// <summary>
        /// Builds a claims identity named after TaskName, with a Service claim of Device and a
        /// UserId claim of Guid.Empty. It turns that identity into a help desk token and sets the
        /// token on the given connection.
        /// </summary>
        protected void ApplyNewToken(IRestApiConnection connection)
        {
            var identity = new ClaimsIdentity(new GenericIdentity(TaskName));
            identity.AddClaim(new Claim("Service", "Device"));
            identity.AddClaim(new Claim("UserId", Guid.Empty.ToString()));

            var helpdeskToken = TokenGenerator.GenerateHelpDeskToken(identity);
            connection.ApplyToken(helpdeskToken);
        }

        /// <summary>
        /// Each subclass must implement this, and it is called once per connection with the same
        /// day.
        /// </summary>
        protected abstract Task TransferData(McConnectionModel mcConnection, DateTime day);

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
