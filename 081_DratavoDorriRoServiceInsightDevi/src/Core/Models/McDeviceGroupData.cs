/*
 * Links one device to one group reference id at a collection time, copying the device id and
 * connection id from the device model.
 */
using Dratavo.DorriRo.Service.Contracts.Device;
using System;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Models
{
    public class McDeviceGroupData
    {
        public McDeviceGroupData(DeviceModel mc, Guid groupReferenceId, DateTime collectedDate)
        {
            CollectedDate = collectedDate;
            McDeviceId = mc.McDeviceId;
            // The ! only silences nullable warnings; a null connection id still becomes 0 through
            // GetValueOrDefault.
            McConnectionId = mc.McConnectionId!.GetValueOrDefault();
            ReferenceId = groupReferenceId;
        }

        public DateTime CollectedDate { get; set; }
        public string McDeviceId { get; set; }
        public int McConnectionId { get; set; }
        public Guid ReferenceId { get; set; }
    }
}
