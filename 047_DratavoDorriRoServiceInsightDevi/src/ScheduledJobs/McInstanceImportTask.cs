/*
 * Scheduled job that authenticates under a service identity, reads every MobiControl connection
 * known to the connections service, and inserts or updates a stored MC instance record for each
 * one in turn. A failure anywhere is logged and rethrown, and any connections not yet handled are
 * then skipped.
 */
using FluentScheduler;

using log4net;

using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Account;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Providers;

using System;
using System.Security.Claims;
using System.Security.Principal;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.ScheduledJobs
{
    /// <summary>
    /// Implements a scheduled task that imports and updates MC Instances.
    /// </summary>
    public class McInstanceImportTask : IJob
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(McInstanceImportTask));

        private IMcConnectionsService McConnectionsService { get; }

        private ITokenGenerator TokenGenerator { get; }

        private IBatchImportDataProvider DataProvider { get; }

        private string TaskName => nameof(McInstanceImportTask);

        /// <summary>
        /// Initializes a new instance of the <see cref="McInstanceImportTask"/> class.
        /// </summary>
        /// <param name="mcConnectionsService"></param>
        /// <param name="tokenGenerator"></param>
        /// <param name="dataProvider"></param>
        public McInstanceImportTask(
            IMcConnectionsService mcConnectionsService,
            ITokenGenerator tokenGenerator,
            IBatchImportDataProvider dataProvider)
        {
            // All three dependencies are checked here, so a null argument fails at construction
            // rather than during a scheduled run.
            McConnectionsService = mcConnectionsService ?? throw new ArgumentNullException(nameof(mcConnectionsService));
            TokenGenerator = tokenGenerator ?? throw new ArgumentNullException(nameof(tokenGenerator));
            DataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
        }

        /// <inheritdoc/>
        public void Execute()
        {
            try
            {
                Log.InfoFormat("{0} starting", TaskName);

                // The identity carries a Service claim of Device and a UserId claim set to
                // Guid.Empty, and it is turned into a help-desk token for the connection lookup.
                var claimsIdentity = new ClaimsIdentity(new GenericIdentity(TaskName));
                claimsIdentity.AddClaim(new Claim("Service", "Device"));
                claimsIdentity.AddClaim(new Claim("UserId", Guid.Empty.ToString()));
                var token = TokenGenerator.GenerateHelpDeskToken(claimsIdentity);
                // Applied before GetMcConnections so that the request is made with this token.
                McConnectionsService.Connection.ApplyToken(token);

                // GetAwaiter with GetResult below blocks this synchronous Execute until the
                // connection list arrives, and rethrows a failure directly instead of wrapping it
                // in an AggregateException.
                var connections = McConnectionsService.GetMcConnections().GetAwaiter();

                foreach (var connection in connections.GetResult())
                {
                    // Connections are handled one at a time, so an exception from one skips every
                    // later connection.
                    ProcessMcConnection(connection);
                }

                Log.InfoFormat("{0} executed successfully", TaskName);
            }
            catch (Exception ex)
            {
                Log.Error(TaskName + " execution failed", ex);
                throw;
            }
        }

        private void ProcessMcConnection(McConnectionModel connection)
        {
            DataProvider.InsertOrUpdateMcInstance(connection);
            Log.DebugFormat("Processed MC connection {0}", connection.Id);
        }
    }
}
