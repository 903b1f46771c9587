/*
 * One group of incompatible devices in a compatibility report: a shared reason and an optional
 * error code, the device identifiers, and a nullable count.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [DataContract]
    public class McDeviceIncompatibilityItem
    {
        [DataMember]
        public int? Count { get; set; }

        [DataMember]
        public string Reason { get; set; }

        [DataMember]
        public IEnumerable<string> Identifiers { get; set; }

        [DataMember]
        public int? ErrorCode { get; set; }
    }
}
