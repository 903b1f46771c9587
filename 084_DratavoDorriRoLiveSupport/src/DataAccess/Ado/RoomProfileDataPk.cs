using System;
using System.CodeDom.Compiler;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado
{
    /// <summary>
    /// PK type for table RoomProfile.
    /// </summary>
    [GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    public class RoomProfileDataPk
    {
        /// <summary>
        /// Gets or sets Id.
        /// </summary>
        public System.Guid Id { get; set; }
    }
    
}
