/*
 * A profile holding one flag that controls public joining of a room.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.Profiles;

public class RoomProfile : BaseProfile
{
    public bool AllowPublicJoin { get; set; }
}
