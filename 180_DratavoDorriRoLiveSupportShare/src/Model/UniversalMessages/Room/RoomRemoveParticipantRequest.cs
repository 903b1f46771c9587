/*
 * Request to remove one participant, by ParticipantId, from the room in RoomId.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;

using System;

public class RoomRemoveParticipantRequest : RoomMessage
{
    /// <summary>
    /// Participant Id
    /// </summary>
    public Guid ParticipantId { get; set; }
}
