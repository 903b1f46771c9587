/*
 * A provisioning profile for one app on one device, with a nullable expiration date.
 */
using System;

namespace Dratavo.MobiControl.Contracts.PublicApi.ProvisioningProfiles
{
    public class ProvisioningProfile
    {
        /// <summary>
        /// Fixed 30-day threshold; because it is const, its value is compiled into calling
        /// assemblies, so changing it requires rebuilding them.
        /// </summary>
        public const int ExpiringInDays = 30;

        public string DeviceId { get; set; }

        public string ApplicationId { get; set; }

        public string ApplicationName { get; set; }

        public ProvisioningProfileStatus Status { get; set; }
        
        public string ProfileName { get; set; }

        public DateTime? ExpirationDate { get; set; }
    }
}
