/*
 * JSON entry pairing a numeric topic id with a boolean flag under short property names.
 */
using System.Text.Json.Serialization;

namespace Landanix.Contracts
{
    public class topicList
    {
        [JsonPropertyName("tId")]
        public int TopicId { get; set; }

        [JsonPropertyName("entry")]
        public bool Entry { get; set; }
    }
}
