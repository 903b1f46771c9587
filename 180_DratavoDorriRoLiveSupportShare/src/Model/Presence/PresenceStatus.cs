/*
 * Presence states. Offline is 0, so an unset value reads as Offline.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.Presence
{
    public enum PresenceStatus
    {
        Offline,
        Available,
        Busy,
        Away,
        NA,
        None
    }
}
