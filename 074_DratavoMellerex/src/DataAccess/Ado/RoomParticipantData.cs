/*
 * Defines the two shapes of the room-to-participant link. RoomParticipantData is the full row: the
 * provider maps read results into it and turns it into bulk-insert rows. RoomParticipantDataPk
 * carries the same two ids as a key, and the bulk-delete filter is built from it.
 */
#nullable enable

using System;


namespace Dratavo.Mellerex.DataAccess.Ado
{
    /// <summary>
    /// Data Access Model of '[RoomParticipant]' table.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    public class RoomParticipantData
    {
        public System.Guid RoomId { get; set; }
        public System.Guid ParticipantId { get; set; }
    }

    [global::System.CodeDom.Compiler.GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    public class RoomParticipantDataPk
    {
        public System.Guid RoomId { get; set; }
        public System.Guid ParticipantId { get; set; }            
    }
}
