/*
 * Holds one row of the room table. Value-type columns that may be missing are nullable, and IsP2P
 * and Id are the only non-nullable value members. The class has properties only and no behavior,
 * so any rules about these values live in the code that fills or reads it.
 */
#nullable enable

using System;


namespace Dratavo.Mellerex.DataAccess.Ado
{
    /// <summary>
    /// Data Access Model of '[Room]' table.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    public class RoomData
    {
        public System.Guid Id { get; set; }
        public string Name { get; set; }
        public int? RoomType { get; set; }
        /// <summary>
        /// Unlike the nullable members beside it, this flag is a plain bool, so it has no way to
        /// carry a missing value.
        /// </summary>
        public bool IsP2P { get; set; }
        public System.Guid? OwnerId { get; set; }
        public System.DateTime? CreationTime { get; set; }
        public System.Guid? RoomProfileId { get; set; }
        public System.Guid? CallProfileId { get; set; }
        public System.Guid? ChatProfileId { get; set; }
        public int? SupportChannel { get; set; }
    }
}
