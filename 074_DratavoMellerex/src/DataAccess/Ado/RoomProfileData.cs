/*
 * Two plain property holders for the RoomProfile table, one with a row's values and one with only
 * its Guid key, neither doing any checks.
 */
#nullable enable

using System;


namespace Dratavo.Mellerex.DataAccess.Ado
{
    /// <summary>
    /// Data Access Model of '[RoomProfile]' table.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    public class RoomProfileData
    {
        public System.Guid Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Nullable, so null is a third state kept apart from false.
        /// </summary>
        public System.Nullable<bool> AllowPublicJoin { get; set; }
        public System.Nullable<System.DateTime> ExpirationTime { get; set; }
    }
    [global::System.CodeDom.Compiler.GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    public class RoomProfileDataPk
    {
        /// <summary>
        /// Holds only the key, the same Guid as RoomProfileData.Id.
        /// </summary>
        public System.Guid Id { get; set; }
    }
}
