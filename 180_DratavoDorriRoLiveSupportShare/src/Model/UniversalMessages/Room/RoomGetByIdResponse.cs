/*
 * Returns the requested room; Room is nullable and may be absent.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;

public class RoomGetByIdResponse : MellerexMessage
{
    /// <summary>
    /// Room
    /// </summary>
    public RoomContract? Room { get; set; }
}
