using System;
using System.CodeDom.Compiler;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado
{
    /// <summary>
    /// A DTO class representing the primary key of the ChatMessage table structure.
    /// </summary>
    [GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    public class ChatMessageDataPk
    {
        /// <summary>
        /// Gets or sets the underlying database column value for the Id property.
        /// </summary>
        /// <value>The message identifier</value>
        public Guid Id { get; set; }
    }
}
