/*
 * Scheduled import that pulls MobiControl device records page by page for one connection and
 * stores those whose path matches an active device group, together with their device-to-group
 * links for the given day. PreDataTransfer clears all stored device info and the day's device
 * groups. TransferData then fetches pages of the supported device families, keeps only devices in
 * groups of interest, and bulk-uploads them. The shared DataProvider supplies both the batch size
 * used as the page size and the active group ids that decide which devices are kept.
 */
using FluentScheduler;

using log4net;

using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Security;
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
    /// Implements the device info import scheduled task.
    /// </summary>
    // https://github.com/fluentscheduler/FluentScheduler
    public class McDeviceInfoImportTask : BaseDeviceImportTask
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(McDeviceInfoImportTask));

        /// <inheritdoc/>
        protected override string TaskName => nameof(McDeviceInfoImportTask);

        /// <summary>
        /// Initializes a new instance of the <see cref="McDeviceInfoImportTask"/> class.
        /// </summary>
        /// <param name="mcConnectionsService"></param>
        /// <param name="deviceService"></param>
        /// <param name="tokenGenerator"></param>
        /// <param name="dataProvider"></param>
        public McDeviceInfoImportTask(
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
            // For data integrity reasons we need to delete devices and links before they are reinserted
            DataProvider.DeleteAllMcDeviceInfo();
            DataProvider.DeleteDeviceGroups(day);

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
                // Only these device families are requested from the device service, so devices of
                // any other family are never fetched.
                var supportedDeviceFamilies = new[] { "Android", "AndroidPlus", "WindowsCE", "WindowsDesktop", "WindowsPhone" };
                await TransferDevicesAndDeviceGroupData(mcConnection, day, supportedDeviceFamilies);
            }
            finally
            {
                stopWatch.Stop();
                // Logged in finally so the timing is recorded even when the transfer throws; the
                // #,### format writes, for example, 12345 ms as 12,345.
                Log.DebugFormat(
                    "{0}:{1} McConnection {2}, Took: {3:#,###}ms",
                    TaskName,
                    nameof(TransferData),
                    mcConnection.Id,
                    stopWatch.ElapsedMilliseconds);
            }
        }

        private void SaveDevices(IEnumerable<DeviceModel> devices)
        {
            DataProvider.BulkUploadDeviceInfo(devices);
            Log.DebugFormat("Thread #{0} saved {1} devices", Thread.CurrentThread.ManagedThreadId, devices.Count());
        }

        private void SaveDeviceGroupLinks(IEnumerable<DeviceModel> devices, int mcConnectionReferenceId, DateTime day)
        {
            DataProvider.BulkUploadDeviceGroupLinks(devices, mcConnectionReferenceId, day);
            Log.DebugFormat("Thread #{0} linked devices to groups", Thread.CurrentThread.ManagedThreadId);
        }

        private async Task TransferDevicesAndDeviceGroupData(McConnectionModel mcConnection, DateTime day, params string[] deviceFamilies)
        {
            var activeGroupIds = DataProvider.GetActiveGroupIds();
            // With no active group ids the method returns before any fetch, so no devices or links
            // are saved for this connection.
            if (!activeGroupIds.Any())
            {
                Log.Info("There are no device groups associated with a device analysis profile. No devices will be imported.");
                return;
            }

            // Keyed by GroupPath so each device's Path can be matched with one lookup; two kept
            // groups with the same GroupPath would make ToDictionary throw.
            var groupsOfInterest = DataProvider
                .GetDeviceGroups()
                .Where(g => activeGroupIds.Contains(g.ReferenceId))
                .ToDictionary(g => g.GroupPath, g => g);

            int page = 0;
            // A token is applied once before the loop and is refreshed again only when a request
            // fails with RestRequestException.
            ApplyNewToken(DeviceService.Connection);
            do
            {
                // This is the row offset for the request: page number times batch
                // size, e.g. page 3 with a batch size of 500 asks from row 1500.
                var skip = page * DataProvider.BulkUploadBatchSize;
                IEnumerable<DeviceModel> deviceData;
                try
                {
                    deviceData = await DeviceService.GetDevicesByFamily(
                        families: deviceFamilies,
                        mcConnectionId: mcConnection.Id,
                        skip: skip,
                        take: DataProvider.BulkUploadBatchSize);
                }
                catch (RestRequestException)
                {
                    // After a RestRequestException the token is refreshed and the same page, with
                    // the same skip and take, is requested exactly once more; a second failure
                    // propagates out of the method and ends the transfer.
                    ApplyNewToken(DeviceService.Connection);
                    deviceData = await DeviceService.GetDevicesByFamily(
                        families: deviceFamilies,
                        mcConnectionId: mcConnection.Id,
                        skip: skip,
                        take: DataProvider.BulkUploadBatchSize);
                }

                // An empty page from the service is the only way out of the loop, and the check is
                // made on the data before filtering.
                if (deviceData.Any())
                {
                    // Devices whose Path is not a key of groupsOfInterest are dropped, so a
                    // non-empty page can still leave nothing to save.
                    deviceData = deviceData.Where(d => groupsOfInterest.ContainsKey(d.Path));
                    if (deviceData.Any())
                    {
                        Log.DebugFormat("Got {0} valid devices ({1}) on request {2} for McConnection {3} on '{4}'", deviceData.Count(), string.Join(",", deviceFamilies), page, mcConnection.Id, day);
                        SaveDevices(deviceData);
                        // Devices are saved before their group links; both calls use the same
                        // filtered page, and the links are tagged with the connection id and day.
                        SaveDeviceGroupLinks(deviceData, mcConnection.Id, day);
                    }

                    // The page advances whether or not any device survived the filter, so a page
                    // of only unmatched devices does not stop the import.
                    ++page;
                }
                else
                {
                    break;
                }
            }
            while (true);
        }
    }
}
