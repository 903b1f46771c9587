/*
 * Extends the room participant record with an integer participant type, which defaults to zero
 * when not set.
 */
namespace Dratavo.Mellerex.RoomService.Implementation.DataAccess.Extensions;

using System.CodeDom.Compiler;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.DataAccess;
using Dratavo.Mellerex.DataAccess.Ado;

public class RoomParticipantDataExt : RoomParticipantData
{
    public int ParticipantType { get; set; }
}
