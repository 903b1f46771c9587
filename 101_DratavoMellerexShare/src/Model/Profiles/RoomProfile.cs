/*
 * Room profile adding whether the room allows public join.
 */
namespace Dratavo.Mellerex.Share.Model.Profiles
{
    public class RoomProfile : BaseProfile
    {
        public bool AllowPublicJoin { get; set; }
    }
}
