/*
 * One event entry: the __type key fills EventType, beside detail, message and Success and Failure
 * flags. The two flags are separate members; nothing here keeps them opposite, and both default
 * false when omitted.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class MobiControlEvent
    {
        [DataMember(Name = "__type")]
        public string EventType { get; set; }

        [DataMember(Name = nameof(Detail))]
        public string Detail { get; set; }

        [DataMember(Name = nameof(Failure))]
        public bool Failure { get; set; }

        [DataMember(Name = nameof(Message))]
        public string Message { get; set; }

        [DataMember(Name = nameof(Success))]
        public bool Success { get; set; }
    }
}
