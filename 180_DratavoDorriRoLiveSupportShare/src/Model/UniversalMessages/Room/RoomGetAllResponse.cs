/*
 * Response listing rooms as RoomContract items; Rooms stays null until a sender assigns it.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;

using System.Collections.Generic;

public class RoomGetAllResponse : MellerexMessage
{
    /// <summary>
    /// List of rooms
    /// </summary>
    public IEnumerable<RoomContract> Rooms { get; set; } = null!;
}
