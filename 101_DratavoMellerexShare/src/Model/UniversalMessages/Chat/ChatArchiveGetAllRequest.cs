/*
 * Paging request for archived rooms; Skip and Take are nullable, so either may be omitted.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public class ChatArchiveGetAllRequest : MellerexMessage
    {
        public int? Skip { get; set; }
        public int? Take { get; set; }
    }
}
