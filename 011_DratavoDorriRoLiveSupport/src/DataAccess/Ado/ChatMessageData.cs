using System;
using System.CodeDom.Compiler;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado
{
    /// <summary>
    /// A DTO class used to represent the ChatMessage table structure.
    /// </summary>
    [GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    public class ChatMessageData
    {
        /// <summary>
        /// Gets or sets the underlying database column value for the Id property.
        /// </summary>
        /// <value>The message identifier</value>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the underlying database column value for the RoomId property.
        /// </summary>
        /// <value>Room identifier</value>
        public Guid RoomId { get; set; }

        /// <summary>
        /// Gets or sets the underlying database column value for the SenderId property.
        /// </summary>
        /// <value>Sender (participant) identifier</value>
        public Guid? SenderId { get; set; }

        /// <summary>
        /// Gets or sets the underlying database column value for the PayloadType property.
        /// </summary>
        /// <value>Message type</value>
        public Int32 PayloadType { get; set; }

        /// <summary>
        /// Gets or sets the underlying database column value for the Text property.
        /// </summary>
        /// <value>Message body</value>
        public Byte[] Text { get; set; }

        /// <summary>
        /// Gets or sets the underlying database column value for the SendTime property.
        /// </summary>
        /// <value>Time the message was sent</value>
        public Int64 SendTime { get; set; }
    }
}
