/*
 * Snapshot of a device group's path, name and reference id for one connection at a collection
 * time; the empty constructor allows creation without a group model.
 */
using Dratavo.DorriRo.Service.Contracts.Device;
using System;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Models
{
    public class McGroupPathData
    {
        public McGroupPathData()
        {
        }

        public McGroupPathData(DeviceGroupModel group, int mcConnectionId, DateTime collectedDate)
        {
            GroupPath = group.Path;
            Name = group.Name;
            // Guid.Parse throws on a null or badly formed reference id, so such a group cannot be
            // converted.
            ReferenceId = Guid.Parse(group.ReferenceId);
            CollectedDate = collectedDate;
            McConnectionId = mcConnectionId;
        }

        public string GroupPath { get; set; }

        public string Name { get; set; }

        public Guid ReferenceId { get; set; }

        public DateTime CollectedDate { get; set; }

        public int McConnectionId { get; set; }
    }
}
