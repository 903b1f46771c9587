using System;
using System.CodeDom.Compiler;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado
{
    [GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    public class RoomProfileData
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
        /// Gets or sets AllowPublicJoin.
        /// </summary>
        public bool? AllowPublicJoin { get; set; }

        /// <summary>
        /// Gets or sets ExpirationTime.
        /// </summary>
        public System.DateTime? ExpirationTime { get; set; }
    }
    
}
