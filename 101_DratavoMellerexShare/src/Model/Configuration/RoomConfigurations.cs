/*
 * Optional room, call and chat profile ids; each may be null independently.
 */
using System;

namespace Dratavo.Mellerex.Share.Model.Configuration
{
    public class RoomConfigurations
    {
        public Guid? RoomProfileId { get; set; }
        public Guid? CallProfileId { get; set; }
        public Guid? ChatProfileId { get; set; }
    }
}
