using System;
using System.CodeDom.Compiler;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado
{
    /// <summary>
    /// A DTO class used to represent the ChatProfile table structure.
    /// </summary>
    [GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    public class ChatProfileData
    {
        /// <summary>
        /// Gets or sets the underlying database column value for the Id property.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the underlying database column value for the Name property.
        /// </summary>
        /// <value>Profile name</value>
        public String Name { get; set; }

        /// <summary>
        /// Gets or sets the underlying database column value for the SilentInvite property.
        /// </summary>
        /// <value>Clients that receive invites and join the chat silently by default</value>
        public Boolean? SilentInvite { get; set; }

        /// <summary>
        /// Gets or sets the underlying database column value for the InitOnRoomCreation property.
        /// </summary>
        /// <value>Initialize the chat when the room is created</value>
        public Boolean? InitOnRoomCreation { get; set; }
    }
}
