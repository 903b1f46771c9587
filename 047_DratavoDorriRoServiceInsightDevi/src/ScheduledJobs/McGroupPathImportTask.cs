/*
 * Scheduled import that replaces the stored device group paths for a day with the regular groups
 * read from a MobiControl connection. PreDataTransfer deletes the day's group paths. TransferData
 * applies a fresh token, fetches every group of one connection, keeps only those of kind Regular,
 * and bulk-uploads them with the connection and day.
 */
using log4net;

using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Account;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Providers;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.ScheduledJobs
{
    /// <summary>
    /// Implements a scheduled task that imports device group paths from MobiControl.
    /// </summary>
    public class McGroupPathImportTask : BaseDeviceImportTask
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(McGroupPathImportTask));

        /// <inheritdoc/>
        protected override string TaskName => nameof(McGroupPathImportTask);

        /// <summary>
        /// Initializes a new instance of the <see cref="McGroupPathImportTask"/> class.
        /// </summary>
        /// <param name="mcConnectionsService"></param>
        /// <param name="deviceService"></param>
        /// <param name="tokenGenerator"></param>
        /// <param name="dataProvider"></param>
        public McGroupPathImportTask(
            IMcConnectionsService mcConnectionsService,
            IDeviceService deviceService,
            ITokenGenerator tokenGenerator,
            IBatchImportDataProvider dataProvider) : base(
            mcConnectionsService,
            deviceService,
            tokenGenerator,
            dataProvider)
        {
        }

        /// <inheritdoc/>
        protected override Task PreDataTransfer(DateTime day)
        {
            // The deletion is scoped by the day argument, which is the same kind of value later
            // passed to BulkUploadDeviceGroups.
            DataProvider.DeleteGroupPaths(day);

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        protected override async Task TransferData(
            McConnectionModel mcConnection,
            DateTime day)
        {
            var stopWatch = Stopwatch.StartNew();
            try
            {
                // The token is applied right before the single group request; there is no retry
                // here, so a failed request propagates out after the timing is logged in finally.
                ApplyNewToken(DeviceService.Connection);
                var groups = await DeviceService.GetDeviceGroups(mcConnectionId: mcConnection.Id);
                // The comparison is exact and case-sensitive, so only groups whose Kind equals
                // "Regular" are kept.
                groups = groups.Where(g => g.Kind == "Regular");

                Log.DebugFormat("Got a total of {0} regular groups for McConnection {1} on '{2}'", groups.Count(), mcConnection.Id, day);
                // All kept groups are saved in one call, which is made even when the filter leaves
                // none.
                SaveGroups(groups, mcConnection, day);
            }
            finally
            {
                stopWatch.Stop();
                Log.DebugFormat(
                    "{0}:{1} Groups for McConnection {2}, Took: {3:#,###}ms",
                    TaskName,
                    nameof(TransferData),
                    mcConnection.Id,
                    stopWatch.ElapsedMilliseconds);
            }
        }
        /// <summary>
        /// The saved-count log is written only after BulkUploadDeviceGroups returns, so a failed
        /// upload leaves no count in the log.
        /// </summary>
        private void SaveGroups(IEnumerable<DeviceGroupModel> groups, McConnectionModel connection, DateTime day)
        {
            DataProvider.BulkUploadDeviceGroups(groups, connection, day);
            Log.DebugFormat("Thread #{0} saved {1} groups", Thread.CurrentThread.ManagedThreadId, groups.Count());
        }
    }
}
