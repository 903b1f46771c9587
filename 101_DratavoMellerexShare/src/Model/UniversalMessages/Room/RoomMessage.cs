/*
 * Base for room messages; RoomId is a plain Guid that defaults to Guid.Empty.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Room
{
    public class RoomMessage : MellerexMessage
    {
        public Guid RoomId { get; set; }
    }
}
