/*
 * Request naming one participant, for whom a room is fetched or created.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;

using System;

public class RoomGetOrCreateRequest : MellerexMessage
{
    /// <summary>
    /// Participant Id
    /// </summary>
    public Guid ParticipantId { get; set; }
}
