/*
 * Imports an MC connection's regular device groups into local storage for a given day.
 * PreDataTransfer removes the group paths stored for that day. TransferData then applies a fresh
 * token, fetches the connection's groups, keeps those whose Kind is exactly "Regular" and saves
 * them in a single bulk upload, logging the elapsed time in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using log4net;

using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Service.Contracts.Account;
using Dratavo.HelpDesk.Service.Contracts.Device;
using Dratavo.Insight.DeviceAnalysis.Core.Providers;
using Dratavo.DorriRo.Framework.MobiControl.Model;

namespace Dratavo.Insight.DeviceAnalysis.Api.ScheduledJobs
{
    /// <summary>
    ///     Scheduled job for importing MC Group Paths.
    /// </summary>
    public class McGroupPathImportTask : BaseDeviceImportTask
    {
        /// <summary>
        ///     The Logger
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(McGroupPathImportTask));


        /// <inheritdoc />
        protected override string TaskName => nameof(McGroupPathImportTask);

        public McGroupPathImportTask(
            IMcConnectionsService mcConnectionsService,
            IDeviceService deviceService,
            ITokenGenerator tokenGenerator,
            IBatchImportDataProvider dataProvider)
            : base(mcConnectionsService, deviceService, tokenGenerator, dataProvider) {}

        /// <inheritdoc />
        protected override Task PreDataTransfer(DateTime day)
        {
            // Only that day's group paths are removed, so stored data for other days stays.
            DataProvider.DeleteGroupPaths(day);

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        protected override async Task TransferData(McConnectionModel mcConnection, DateTime day)
        {
            var stopWatch = Stopwatch.StartNew();
            try
            {
                // The token is applied once before the request, and there is no retry if the
                // request throws.
                ApplyNewToken(DeviceService.Connection);
                // Only need Regular groups for Device Analysis purpose
                var groups = (await DeviceService.GetDeviceGroups(null, null, mcConnection.Id, null))
                             .Where(g => g.Kind == "Regular");

                // groups is a lazy filter, so this Count, the bulk upload and the Count in
                // SaveBatchToStorage each re-run the Kind comparison, which is ordinal and
                // case-sensitive.
                Logger.DebugFormat("Got a total of {0} regular groups for McConnection {1} on '{2}'", groups.Count(),
                                   mcConnection.Id, day);
                // All regular groups go to storage in one call, with no paging.
                SaveBatchToStorage(groups, mcConnection, day);
            }
            finally
            {
                stopWatch.Stop();
                Logger.DebugFormat("{0}:{1} Groups for McConnection {2}, Took: {3:#,###}ms", TaskName, nameof(TransferData),
                                   mcConnection.Id, stopWatch.ElapsedMilliseconds);
            }
        }


        /// <summary>
        ///     Saves device groups to the <see cref="DataProvider" />.
        /// </summary>
        /// <param name="groups">DeviceGroups to save.</param>
        /// <param name="mcConnection">The MC connection.</param>
        /// <param name="day">Day of the import.</param>
        private void SaveBatchToStorage(IEnumerable<DeviceGroupModel> groups, McConnectionModel mcConnection, DateTime day)
        {
            // The whole connection model, not just its id, is passed along with the day.
            DataProvider.BulkUploadDeviceGroups(groups, mcConnection, day);

            Logger.DebugFormat("Thread #{0} saved {1} groups", Thread.CurrentThread.ManagedThreadId,
                               groups.Count());
        }

    }
}
