/*
 * One management server entry in McServersModel, with address, port, status, URL override and
 * console user count.
 */
using System;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [DataContract]
    public class McManagementServer
    {
        [DataMember]
        public string Fqdn { get; set; }

        [DataMember]
        public int? PortNumber { get; set; }

        /// <summary>
        /// Typed object, so callers must check the runtime type of whatever the deserializer
        /// produced.
        /// </summary>
        [DataMember]
        public object Description { get; set; }

        /// <summary>
        /// An omitted StatusTime reads as default(DateTime), not null.
        /// </summary>
        [DataMember]
        public DateTime StatusTime { get; set; }

        [DataMember]
        public string MacAddress { get; set; }

        [DataMember]
        public string ValraNixServerUrlOverride { get; set; }

        [DataMember]
        public int TotalConsoleUsers { get; set; }

        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Status { get; set; }
    }
}
