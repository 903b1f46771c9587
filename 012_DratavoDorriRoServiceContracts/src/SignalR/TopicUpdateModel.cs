using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Service.Contracts.SignalR
{
    /// <summary>
    /// What a live-data client receives for a topic it subscribed to.
    /// </summary>
    [DataContract]
    public class TopicUpdateModel
    {
        [DataMember(Name = "topicName")]
        public string TopicName { get; set; }

        [DataMember(Name = "data")]
        public object Data { get; set; }
    }
}
