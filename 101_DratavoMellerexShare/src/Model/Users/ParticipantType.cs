/*
 * Participant kinds; default(ParticipantType) is Device, because Device has ordinal 0.
 */
namespace Dratavo.Mellerex.Share.Model.Users
{
    public enum ParticipantType
    {
        Device,
        User,
        Anonymous
    }
}
