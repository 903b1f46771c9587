/*
 * Setup exchange: the request may carry a connection id, and the response returns the end point,
 * the keep-alive interval in seconds and the client settings.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Signaling
{
    public class SignalingSetupRequest: MellerexMessage
    {
        [JsonPropertyName("cid")]
        public Guid? ConnectionId { get; set; }
    }

    public class SignalingSetupResponse : MellerexMessage
    {
        [JsonPropertyName("ep")]
        public MessageEndPoint EndPoint { get; set; }

        [JsonPropertyName("ki")]
        public int ClientKeepAliveInSec { get; set; }

        [JsonPropertyName("cs")]
        public ClientConfigutation ClientSettings { get; set; }
    }
}
