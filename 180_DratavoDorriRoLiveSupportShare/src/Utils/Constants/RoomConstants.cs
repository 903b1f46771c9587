/*
 * Default participant limit per room and the room config key prefix.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Utils.Constants;

public class RoomConstants
{
    public const int DefaultParticipantLimitPerRoom = 3;
    public const string RoomConfigPrefix = "RoomConfig.";
}
