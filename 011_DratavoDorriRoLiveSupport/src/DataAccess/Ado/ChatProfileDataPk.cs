using System;
using System.CodeDom.Compiler;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado
{
    /// <summary>
    /// A DTO class representing the primary key of the ChatProfile table structure.
    /// </summary>
    [GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    public class ChatProfileDataPk
    {
        /// <summary>
        /// Gets or sets the underlying database column value for the Id property.
        /// </summary>
        public Guid Id { get; set; }
    }
}
