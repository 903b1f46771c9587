/*
 * Describes a room for transport: owner, name, participants, creation and activity times, type and
 * optional support channel, mostly under short JSON property names.
 */
using Dratavo.Mellerex.Share.Model.Room;
using Dratavo.Mellerex.Share.Model.SupportRequest;
using Dratavo.Mellerex.Share.PubSub.Contract.Events;
using System.Text.Json.Serialization;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Room
{
    public class RoomContract
    {
        /// <summary>
        /// Id and RoomType have no JsonPropertyName, so they serialize under their default names.
        /// </summary>
        public Guid Id { get; set; }

        [JsonPropertyName("oid")]
        public Guid? OwnerId { get; set; }

        [JsonPropertyName("nm")]
        public string Name { get; set; }

        [JsonPropertyName("pcts")]
        public IList<RoomParticipant> Participants { get; set; }

        [JsonPropertyName("ct")]
        public DateTime? CreationTime { get; set; }

        [JsonPropertyName("at")]
        public DateTime? ActivityTime { get; set; }

        public RoomType RoomType { get; set; }

        [JsonPropertyName("sc")]
        public SupportChannel? SupportChannel { get; set; }
    }
}
