namespace Dratavo.Mellerex.Integration.Xds.Configurations
{
    using System.Collections.Generic;
    using Dratavo.Mellerex.Share.Model.SupportRequest;

    /// <summary>
    /// Support queue configuration.
    /// </summary>
    public class SupportQueueConfiguration
    {
        /// <summary>
        /// Gets or sets the support queue.
        /// </summary>
        public SupportQueue Queue { get; set; }

        /// <summary>
        /// Gets or sets the permission configurations to the role service.
        /// </summary>
        public IEnumerable<SupportQueuePermissionItem> Permissions { get; set; }

        /// <summary>
        /// Gets or sets the MobiControl profile connection id.
        /// </summary>
        public int? McConnectionId { get; set; }

        /// <summary>
        /// Gets or sets the device profile filter.
        /// </summary>
        public string DeviceProfileFilter { get; set; }
    }

    /// <summary>
    /// A singular permission configuration to the role service.
    /// </summary>
    public class SupportQueuePermissionItem
    {
        /// <summary>
        /// Gets or sets the role id.
        /// </summary>
        public int RoleId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the permission is allowed or not.
        /// </summary>
        public bool IsAllowed { get; set; }
    }
}
