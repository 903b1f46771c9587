/*
 * A profile assigned to a device, identified by ReferenceId and VersionNumber, with a mandatory
 * flag, an optional assignment date, and the configurations and packages it holds.
 */
using System;

namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public class DeviceProfile
    {
        public string ReferenceId { get; set; }

        public string Name { get; set; }

        public int VersionNumber { get; set; }

        public DeviceProfileStatus Status { get; set; }

        public bool IsMandatory { get; set; }

        public DateTime? AssignmentDate { get; set; }

        public DeviceConfiguration[] Configurations { get; set; }

        public DevicePackage[] Packages { get; set; }
    }
}
