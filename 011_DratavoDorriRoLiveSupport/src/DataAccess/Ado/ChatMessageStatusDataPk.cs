using System;
using System.CodeDom.Compiler;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado
{
    /// <summary>
    /// A DTO class representing the primary key of the ChatMessageStatus table structure.
    /// </summary>
    [GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    public class ChatMessageStatusDataPk
    {
        /// <summary>
        /// Gets or sets the underlying database column value for the MessageId property.
        /// </summary>
        /// <value>The message identifier</value>
        public Guid MessageId { get; set; }

        /// <summary>
        /// Gets or sets the underlying database column value for the ParticipantId property.
        /// </summary>
        /// <value>The message consumer (participant) identifier</value>
        public Guid ParticipantId { get; set; }
    }
}
