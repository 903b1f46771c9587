using System.Collections.Generic;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public class ChatArchiveGetAllResponse : MellerexMessage
    {
        /// <summary>
        /// Collection of rooms the archive (agent or room) participates in.
        /// </summary>
        public IEnumerable<ChatArchiveRoom> Sessions { get; set; }
    }
}
