/*
 * A room participant record with an integer participant type added to it.
 */
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Extensions;

public class RoomParticipantDataExt : RoomParticipantData
{
    public int ParticipantType { get; set; }
}
