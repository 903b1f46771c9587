/*
 * Server inventory: product version and build, with deployment and management server lists.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class McServersModel
    {
        [DataMember]
        public string ProductVersion { get; set; }

        [DataMember]
        public string ProductVersionBuild { get; set; }

        /// <summary>
        /// Both lists stay null, not empty, when the payload omits them.
        /// </summary>
        [DataMember]
        public IEnumerable<McDeploymentServer> DeploymentServers { get; set; }

        [DataMember]
        public IEnumerable<McManagementServer> ManagementServers { get; set; }
    }
}
