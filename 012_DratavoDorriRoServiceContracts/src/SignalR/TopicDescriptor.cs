using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Service.Contracts.SignalR
{
    /// <summary>
    /// A topic a live-data client subscribes to: the topic's name, the entity it concerns and
    /// context entries (such as the entity's group).
    /// </summary>
    [DataContract]
    public class TopicDescriptor
    {
        [DataMember(Name = "topicName")]
        public string TopicName { get; set; }

        [DataMember(Name = "entityId")]
        public string EntityId { get; set; }

        [DataMember(Name = "context")]
        public Dictionary<string, string> Context { get; set; }

        /// <summary>
        /// The name of the hub group for the topic: equal descriptors give the same string.
        /// </summary>
        public override string ToString()
        {
            var context = Context == null ? string.Empty : string.Join(";", Context.OrderBy(c => c.Key, System.StringComparer.Ordinal).Select(c => c.Key + "=" + c.Value));
            return $"{TopicName}:{EntityId}:{context}";
        }
    }
}
