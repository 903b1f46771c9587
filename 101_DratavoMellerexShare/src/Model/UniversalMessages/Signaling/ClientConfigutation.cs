/*
 * Client settings sent under short JSON names: a participant limit per room and an optional call
 * invite timeout in seconds.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Signaling
{
    public class ClientConfigutation
    {
        [JsonPropertyName("pl")]
        public int ParticipantLimitPerRoom { get; set; }

        [JsonPropertyName("ct")]
        public int? CallInviteTimeoutInSec { get; set; }
    }
}
