/*
 * Enrollment profile details for a device: profile name and status, asset tag, who assigned it and
 * when, and the profile assign and push times; every time is nullable.
 */
using System;

namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public class DeviceAppleDepInfo
    {
        public string ProfileName { get; set; }

        public string AssetTag { get; set; }

        public DateTime? AssignDate { get; set; }

        public string AssignedBy { get; set; }

        public ProfileStatus ProfileStatus { get; set; }

        public DateTime? ProfileAssignTime { get; set; }

        public DateTime? ProfilePushTime { get; set; }
    }
}
