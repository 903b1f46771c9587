/*
 * Contract for batch importing device data. It covers bulk uploads of devices, device groups and
 * group links for a connection and collection date, deletions keyed by that date, and execution of
 * the cook and sync steps. It also covers reads of batch settings, active group ids and results,
 * plus commit or rollback against a chosen database target.
 */
using System;
using System.Collections.Generic;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Contracts.Insight;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Models;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Providers
{
    public interface IBatchImportDataProvider
    {
        int BulkUploadBatchSize { get; }
        void BulkUploadDeviceGroupLinks(IEnumerable<DeviceModel> devices, int mcConnectionId, DateTime collectedDate);
        void BulkUploadDeviceGroups(IEnumerable<DeviceGroupModel> deviceGroups, McConnectionModel mcConnection, DateTime collectedDate);
        void BulkUploadDeviceInfo(IEnumerable<DeviceModel> devices);
        /// <summary>
        /// Commit and Rollback take a DeviceAnalysisDb, so each call picks Cook, DW or All.
        /// </summary>
        void Commit(DeviceAnalysisDb db);
        void DeleteAllMcDeviceInfo();
        void DeleteDeviceGroups(DateTime collectedDate);
        void DeleteGroupPaths(DateTime collectedDate);
        void ExecuteBatchCookAll();
        void ExecuteSyncMc();
        BatchImportJobResultModel GetBatchResult();
        IEnumerable<Guid> GetActiveGroupIds();
        IEnumerable<McGroupPathData> GetDeviceGroups();
        DateTime GetBatchCollectedDate();
        int[] GetBatchStartHours();
        void InsertOrUpdateMcInstance(McConnectionModel mcConnection);
        void Rollback(DeviceAnalysisDb db);
    }
}
