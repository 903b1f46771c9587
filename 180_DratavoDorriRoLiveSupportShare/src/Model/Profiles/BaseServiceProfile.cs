/*
 * Adds two flags, SilentInvite and InitOnRoomCreation, to the base profile's Id and Name.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.Profiles;

public class BaseServiceProfile : BaseProfile
{
    public bool SilentInvite { get; set; }
    public bool InitOnRoomCreation { get; set; }
}
