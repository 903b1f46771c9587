/*
 * Imports device records from an MC connection into local storage for a given day, keeping only
 * devices whose path matches a device group tied to an active group id. PreDataTransfer first
 * clears the stored device info and that day's device groups. TransferData then pages through the
 * device service for a fixed set of device families and saves each filtered page as device rows
 * and as device-group links. Paging, filtering and token refresh all happen in
 * RetrieveDevicesAndTransferData, and TransferData logs the elapsed time whether or not the
 * transfer throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using log4net;

using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Service.Contracts.Account;
using Dratavo.HelpDesk.Service.Contracts.Device;
using Dratavo.Insight.DeviceAnalysis.Core.Providers;
using Dratavo.DorriRo.Framework.MobiControl.Model;

namespace Dratavo.Insight.DeviceAnalysis.Api.ScheduledJobs
{
    /// <summary>
    ///     Scheduled job for importing MC Device Info.
    /// </summary>
    public class McDeviceInfoImportTask : BaseDeviceImportTask
    {
        /// <summary>
        ///     The Logger
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(McDeviceInfoImportTask));


        /// <inheritdoc />
        protected override string TaskName => nameof(McDeviceInfoImportTask);

        public McDeviceInfoImportTask(
            IMcConnectionsService mcConnectionsService,
            IDeviceService deviceService,
            ITokenGenerator tokenGenerator,
            IBatchImportDataProvider dataProvider)
            : base(mcConnectionsService, deviceService, tokenGenerator, dataProvider) {}


        /// <inheritdoc />
        protected override Task PreDataTransfer(DateTime day)
        {
            // Device info is cleared without a day argument, so every stored row goes, while group
            // data is removed only for the import day.
            DataProvider.DeleteAllMcDeviceInfo();
            
            DataProvider.DeleteDeviceGroups(day);

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        protected override async Task TransferData(McConnectionModel mcConnection, DateTime day)
        {
            var stopWatch = Stopwatch.StartNew();
            try
            {
                // Only devices in these families are requested; other families are never fetched.
                var deviceFamilies = new[]
                                     {
                                         "Android",
                                         "AndroidPlus",
                                         "WindowsCE",
                                         "WindowsDesktop",
                                         "WindowsPhone"
                                     };

                await RetrieveDevicesAndTransferData(mcConnection, day, deviceFamilies);
            }
            finally
            {
                stopWatch.Stop();
                // The #,### format prints 12345 ms as 12,345 and prints nothing for 0 ms. Because
                // this runs in finally, the timing is also logged when the transfer throws.
                Logger.DebugFormat("{0}:{1} McConnection {2}, Took: {3:#,###}ms", TaskName, nameof(TransferData),
                                   mcConnection.Id, stopWatch.ElapsedMilliseconds);
            }
        }


        /// <summary>
        ///     Saves devices to the <see cref="DataProvider" />.
        /// </summary>
        /// <param name="batch">Devices to save.</param>
        private void SaveBatchToStorage(IEnumerable<DeviceModel> batch)
        {
            DataProvider.BulkUploadDeviceInfo(batch);

            // Count() enumerates the batch again; with the lazy filter passed in from
            // RetrieveDevicesAndTransferData, this re-runs the path check.
            Logger.DebugFormat("Thread #{0} saved {1} devices", Thread.CurrentThread.ManagedThreadId,
                               batch.Count());
        }

        /// <summary>
        ///     Saves device-group links to the <see cref="DataProvider" />.
        /// </summary>
        /// <param name="batch">Devices.</param>
        /// <param name="connectionId">Id of the MC connection.</param>
        private void SaveDeviceGroupLinksToStorage(IEnumerable<DeviceModel> batch, int connectionId, DateTime day)
        {
            DataProvider.BulkUploadDeviceGroupLinks(batch, connectionId, day);
            Logger.DebugFormat("Thread #{0} linked devices to groups", Thread.CurrentThread.ManagedThreadId);
        }

        /// <summary>
        ///     Retrieves devices from the specified <see cref="IDeviceService" />
        ///     and saves them into the <see cref="DataProvider" />.
        /// </summary>
        /// <param name="mcConnection">The MC connection.</param>
        /// <param name="day">Day of the import.</param>
        /// <param name="deviceFamilies">Familiy types the retrieval process wants.</param>
        private async Task RetrieveDevicesAndTransferData(McConnectionModel mcConnection, DateTime day,
                                                          params string[] deviceFamilies)
        {
            // With no active group ids, no device request is made, since no device could pass the
            // path filter.
            var activeGroupIds = DataProvider.GetActiveGroupIds();
            if (!activeGroupIds.Any())
            {
                Logger.Info("There are no device groups associated with a device analysis profile. No devices will be imported.");
                return;
            }

            // Maps GroupPath to group for active groups only; ToDictionary throws
            // ArgumentException if two active groups share a GroupPath.
            var groupsOfInterest = DataProvider.GetDeviceGroups()
                                               .Where(g => activeGroupIds.Contains(g.ReferenceId))
                                               .ToDictionary(g => g.GroupPath, g => g);

            var requestCounter = 0;
            ApplyNewToken(DeviceService.Connection);
            while (true)
            {
                // Offset paging: with a batch size of 500, request 0 skips 0, request 1 skips 500
                // and request 2 skips 1000.
                var skip = requestCounter * DataProvider.BulkUploadBatchSize;
                IEnumerable<DeviceModel> devices;
                try
                {
                    devices = await DeviceService.GetDevicesByFamily(deviceFamilies, mcConnection.Id, null, null, skip,
                                                                     DataProvider.BulkUploadBatchSize);
                }
                catch (RestRequestException)
                {
                    // A RestRequestException triggers one retry of the same page with a fresh
                    // token. If the retry throws too, the exception propagates out of
                    // TransferData.
                    ApplyNewToken(DeviceService.Connection);
                    devices = await DeviceService.GetDevicesByFamily(deviceFamilies, mcConnection.Id, null, null, skip,
                                                                     DataProvider.BulkUploadBatchSize);
                }

                // The loop ends only when the service returns an empty page. A page whose devices
                // all fall outside the groups of interest still advances the counter, so filtering
                // never stops paging early.
                if (devices.Any())
                {
                    // The filter is lazy, so Any, Count and both save calls each re-evaluate it
                    // against the same page.
                    devices = devices.Where(d => groupsOfInterest.ContainsKey(d.Path));
                    if (devices.Any())
                    {
                        Logger.DebugFormat("Got {0} valid devices ({1}) on request {2} for McConnection {3} on '{4}'",
                                           devices.Count(), string.Join(",", deviceFamilies), requestCounter,
                                           mcConnection.Id, day);

                        SaveBatchToStorage(devices);

                        // Devices are saved before their group links, which are tagged with this
                        // connection id and day.
                        SaveDeviceGroupLinksToStorage(devices, mcConnection.Id, day);
                    }

                    ++requestCounter;
                }
                else
                {
                    break;
                }
            }
        }
    }
}
