/*
 * Fields shared by the call and chat profiles: two behavior flags.
 */
namespace Dratavo.Mellerex.Share.Model.Profiles
{
    public class BaseServiceProfile : BaseProfile
    {
        public bool SilentInvite { get; set; }
        public bool InitOnRoomCreation { get; set; }
    }
}
