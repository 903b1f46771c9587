/*
 * Extends the room record with an optional participant id, null when none is set.
 */
using System.CodeDom.Compiler;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.DataAccess;
using Dratavo.Mellerex.DataAccess.Ado;

namespace Dratavo.Mellerex.RoomService.Implementation.DataAccess.Extensions;

public class RoomDataExt : RoomData
{
    public Guid? ParticipantId { get; set; }
}
