/*
 * Response to get-or-create, holding the room or null.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;

public class RoomGetOrCreateResponse : MellerexMessage
{
    /// <summary>
    /// Room
    /// </summary>
    public RoomContract? Room { get; set; }
}
