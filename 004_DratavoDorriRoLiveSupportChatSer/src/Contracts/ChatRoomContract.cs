/*
 * Carries a chat room's identity, type, status, support channel, message info, messages and
 * participant ids as a settable data contract with no behaviour of its own.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.Room;
using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

namespace Dratavo.DorriRo.LiveSupport.ChatService.Entities.Contracts
{
    public class ChatRoomContract
    {
        public Guid RoomId { get; set; }

        public string Name { get; set; }
        
        public RoomType RoomType { get; set; }

        /// <summary>
        /// Both collections start as empty lists, so a new contract has no null collection unless a
        /// caller assigns null.
        /// </summary>
        public IEnumerable<ChatMessage> ChatMessages { get; set; } = new List<ChatMessage>();

        public IEnumerable<Guid> Participants { get; set; } = new List<Guid>();

        public MessageInfo MessageInfo { get; set; }

        public ChatRoomStatus ChatRoomStatus { get; set; }

        public SupportChannel SupportChannel { get; set; }
    }
}
