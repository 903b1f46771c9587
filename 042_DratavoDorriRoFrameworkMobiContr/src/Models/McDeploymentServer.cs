/*
 * Data contract describing a deployment server: its name, and a flag saying whether it is
 * connected. It also holds a device management address kept apart from the primary and secondary
 * management addresses, and a status typed as McServerStatus.
 */
using System.Runtime.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [DataContract]
    public class McDeploymentServer
    {
        [DataMember]
        public string DeviceManagementAddress { get; set; }

        [DataMember]
        public bool IsConnected { get; set; }

        [DataMember]
        public string PrimaryManagementAddress { get; set; }

        [DataMember]
        public string SecondaryManagementAddress { get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the status of the deployment server.
        /// </summary>
        [DataMember]
        public McServerStatus Status { get; set; }
    }
}
