/*
 * Presence states; Offline is zero and so the default value.
 */
namespace Dratavo.Mellerex.Share.Model.Presence
{
    public enum PresenceStatus
    {
        Offline = 0,
        Available,
        Busy,
        Away,
    }
}
