using System;
using System.CodeDom.Compiler;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado
{
    /// <summary>
    /// A DTO class used to represent the ChatMessageStatus table structure.
    /// </summary>
    [GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    public class ChatMessageStatusData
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

        /// <summary>
        /// Gets or sets the underlying database column value for the Status property.
        /// </summary>
        /// <value>Message status</value>
        public Int32 Status { get; set; }

        /// <summary>
        /// Gets or sets the underlying database column value for the ReceivedTime property.
        /// </summary>
        /// <value>The time the message was received</value>
        public Int64? ReceivedTime { get; set; }

        /// <summary>
        /// Gets or sets the underlying database column value for the ReadTime property.
        /// </summary>
        /// <value>The time the message was read</value>
        public Int64? ReadTime { get; set; }
    }
}
