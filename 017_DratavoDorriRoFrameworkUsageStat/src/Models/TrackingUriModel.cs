/*
 * Gives the tracked-request interface a concrete class that DataContractSerializer can read and
 * write, with every property serialized.
 */
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.UsageStatistics.Models
{
    /// <summary>
    /// An empty namespace replaces the one that would be derived from the CLR namespace, so the
    /// serialized elements carry none.
    /// </summary>
    [DataContract(Namespace = "")]
    public class TrackingUriModel : ITrackingUriModel
    {
        [DataMember]
        public string User { get; set; }
        [DataMember]
        public string AngularUriPath { get; set; }
        [DataMember]
        public string AngularUriQuery { get; set; }
        [DataMember]
        public string ResourceUriPath { get; set; }
        [DataMember]
        public string ResourceUriQuery { get; set; }
        [DataMember]
        public string RequestType { get; set; }
        [DataMember]
        public string SessionId { get; set; }
    }
}
