using System;
using System.CodeDom.Compiler;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado
{
    [GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    public class RoomData
    {
        /// <summary>
        /// Gets or sets Id.
        /// </summary>
        public System.Guid Id { get; set; }

        /// <summary>
        /// Gets or sets Name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets RoomType.
        /// </summary>
        public int? RoomType { get; set; }

        /// <summary>
        /// Gets or sets OwnerId.
        /// </summary>
        public System.Guid? OwnerId { get; set; }

        /// <summary>
        /// Gets or sets CreationTime.
        /// </summary>
        public System.DateTime? CreationTime { get; set; }

        /// <summary>
        /// Gets or sets RoomProfileId.
        /// </summary>
        public System.Guid? RoomProfileId { get; set; }

        /// <summary>
        /// Gets or sets CallProfileId.
        /// </summary>
        public System.Guid? CallProfileId { get; set; }

        /// <summary>
        /// Gets or sets ChatProfileId.
        /// </summary>
        public System.Guid? ChatProfileId { get; set; }

        /// <summary>
        /// Gets or sets SupportChannel.
        /// </summary>
        public int? SupportChannel { get; set; }
    }
    
}
