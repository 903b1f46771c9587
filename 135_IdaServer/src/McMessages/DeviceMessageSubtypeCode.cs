/*
 * Numeric subtype codes for device messages, from 1 to 8. Unknown is an alias of None, so both
 * equal zero.
 */
namespace Ida.Server.McMessages
{
    enum DeviceMessageSubtypeCode
    {
        None = 0,
        Unknown = None,
        DeviceRebalanceMsg = 1,
        LiveViewMsg = 2,
        ConfigSyncMsg = 3,
        MellerexAppMsg = 4,
        WatchListMsg = 5,
        DataDeliveryMsg = 6,
        VpnStats = 7,
        FindDevice = 8,
    }
}
