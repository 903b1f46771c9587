/*
 * Holds two settable chat settings: a message batch size and a flag for fetching past messages.
 */
namespace Dratavo.DorriRo.LiveSupport.ChatService.Entities.Configuration
{
    public class ChatConfiguration
    {
        public int MessagesBatchSize { get; set; }

        public bool IsFetchingPastMessages { get; set; }
    }
}
