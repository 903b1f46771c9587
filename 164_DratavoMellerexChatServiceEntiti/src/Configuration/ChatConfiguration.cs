/*
 * Plain settings object with a batch size and a fetch flag.
 */
namespace Dratavo.Mellerex.ChatService.Entities.Configuration;

public class ChatConfiguration
{
    public int MessagesBatchSize { get; set; }
    public bool IsFetchingPastMessages { get; set; }
}
