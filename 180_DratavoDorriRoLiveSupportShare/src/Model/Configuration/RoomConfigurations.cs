using System;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.Configuration
{
    /// <summary>
    /// Contains all config that is applied at the time a room is created (whether Chat or Call)
    /// </summary>
    public class RoomConfigurations
    {
        /// <summary>
        /// Null ids mean the configured default profile is used.
        /// </summary>
        public Guid? RoomProfileId { get; set; }
        public Guid? CallProfileId { get; set; }
        public Guid? ChatProfileId { get; set; }
    }
}
