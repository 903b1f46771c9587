/*
 * Holds a room timeout and a grace period, both in minutes, along with constant defaults of 15 and
 * 1.
 */
using Dratavo.DorriRo.LiveSupport.Share.Settings;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Common.Configurations
{
    public class RoomConfiguration
    {
        public int RoomTimeoutInMin { get; set; }
        public int RoomTimeoutGracePeriodInMin { get; set; }
        public const int DefaultRoomTimeout = 15;
        public const int DefaultRoomTimeoutGracePeriod = 1;
    }
}
