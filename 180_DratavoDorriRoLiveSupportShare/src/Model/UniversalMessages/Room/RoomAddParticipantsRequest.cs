using System.Collections.Generic;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;

/// <summary>
/// Use this message to Add Participants to the Room
/// </summary>
public class RoomAddParticipantsRequest : RoomMessage
{
    /// <summary>
    /// Participants to add to the room named in the message.
    /// </summary>
    public IEnumerable<RoomParticipant> Participants { get; set; }
}
