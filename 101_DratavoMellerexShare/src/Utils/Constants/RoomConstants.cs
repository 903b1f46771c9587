/*
 * Holds the default participant limit per room and the prefix for room configuration keys.
 */
namespace Dratavo.Mellerex.Share.Utils.Constants
{
    public class RoomConstants
    {
        public const int DefaultParticipantLimitPerRoom = 3;
        public const string RoomConfigPrefix = "RoomConfig.";
    }
}
