using System;
using System.Security.Claims;
using System.Security.Principal;

using FluentScheduler;

using log4net;

using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Service.Contracts.Account;
using Dratavo.Insight.DeviceAnalysis.Core.Providers;
using Dratavo.DorriRo.Framework.MobiControl.Model;

namespace Dratavo.Insight.DeviceAnalysis.Api.ScheduledJobs
{
    /// <summary>
    ///     MC instance account importing scheduled job.
    /// </summary>
    public class McInstanceImportTask : IJob
    {
        /// <summary>
        ///     The Logger
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(McInstanceImportTask));


        /// <summary>
        ///     The MC connections service.
        /// </summary>
        private IMcConnectionsService McConnectionsService { get; }

        /// <summary>
        ///     Token generator.
        /// </summary>
        private ITokenGenerator TokenGenerator { get; }

        /// <summary>
        ///     The data provider.
        /// </summary>
        private IBatchImportDataProvider DataProvider { get; }


        /// <summary>
        ///     Name of the task.
        /// </summary>
        private string TaskName => nameof(McInstanceImportTask);


        /// <summary>
        ///     Constructor for <see cref="McInstanceImportTask" />
        /// </summary>
        /// <param name="mcConnectionsService">MC connections service.</param>
        /// <param name="tokenGenerator">HelpDesk token generator.</param>
        /// <param name="dataProvider">Data provider.</param>
        public McInstanceImportTask(IMcConnectionsService mcConnectionsService,
                                    ITokenGenerator tokenGenerator,
                                    IBatchImportDataProvider dataProvider)
        {
            McConnectionsService = mcConnectionsService ?? throw new ArgumentNullException(nameof(mcConnectionsService));
            TokenGenerator = tokenGenerator ?? throw new ArgumentNullException(nameof(tokenGenerator));
            DataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
        }

        /// <inheritdoc />
        public void Execute()
        {
            try
            {
                Logger.InfoFormat("{0} starting", TaskName);
                var genericIdentity = new GenericIdentity(TaskName);
                var claimsIdentity = new ClaimsIdentity(genericIdentity);
                claimsIdentity.AddClaim(new Claim("Service", "Device"));
                claimsIdentity.AddClaim(new Claim("UserId", Guid.Empty.ToString()));

                var helpDeskToken = TokenGenerator.GenerateHelpDeskToken(claimsIdentity);
                McConnectionsService.Connection.ApplyToken(helpDeskToken);
                var connectionsTask = McConnectionsService.GetMcConnections(null);

                var awaiter = connectionsTask.GetAwaiter();
                var connections = awaiter.GetResult();

                foreach (var connection in connections)
                    ProcessMcConnection(connection);

                Logger.InfoFormat("{0} executed successfully", TaskName);
            }
            catch (Exception ex)
            {
                Logger.Error(TaskName + " execution failed", ex);

                // Rethrow the exception to propagate the exception to the job scheduler.
                throw;
            }
        }

        /// <summary>
        ///     Stores or updates the MC instance of a connection in the local DB.
        /// </summary>
        /// <param name="connection">Connection to sync.</param>
        private void ProcessMcConnection(McConnectionModel connection)
        {
            DataProvider.InsertOrUpdateMcInstance(connection);

            Logger.DebugFormat("Processed MC connection {0}", connection.Id);
        }
    }
}
