using System;
using System.CodeDom.Compiler;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado
{
    [GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    public class RoomParticipantData
    {
        /// <summary>
        /// Gets or sets RoomId.
        /// </summary>
        public System.Guid RoomId { get; set; }

        /// <summary>
        /// Gets or sets ParticipantId.
        /// </summary>
        public System.Guid ParticipantId { get; set; }
    }
    
}
