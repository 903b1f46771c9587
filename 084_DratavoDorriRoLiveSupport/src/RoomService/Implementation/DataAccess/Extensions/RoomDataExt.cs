/*
 * A room record with an optional participant id added to it.
 */
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Extensions;

public class RoomDataExt : RoomData
{
    public Guid? ParticipantId { get; set; }
}
