using System.Collections.Generic;

namespace Dratavo.MobiControl.Contracts.PublicApi.Server
{
    /// <summary>
    /// Stores information about one or more MobiControl Console servers
    /// </summary>
    public class Servers
    {
        /// <summary>
        /// Gets or sets product version.
        /// </summary>
        public string ProductVersion { get; set; }

        /// <summary>
        /// Gets or sets product version and build information.
        /// </summary>
        public string ProductVersionBuild { get; set; }

        /// <summary>
        /// Gets or sets list of deployment servers.
        /// </summary>
        public IEnumerable<DeploymentServer> DeploymentServers { get; set; }

        /// <summary>
        /// Gets or sets list of management servers.
        /// </summary>
        public IEnumerable<ManagementServer> ManagementServers { get; set; }

        /// <summary>
        /// Gets or sets the assist server.
        /// </summary>
        public ValraNixServer ValraNixServer { get; set; }
    }
}
