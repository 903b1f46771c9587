/*
 * Codes for unified-message errors; explicit numbers keep each member's integer value stable if
 * members are reordered.
 */
namespace Dratavo.Mellerex.Share.Exceptions.UnifiedMessages
{
    public enum ErrorCode
    {
        Generic = 0,
        CallExpired = 1,
        PeerDisconnected = 2,
        SetupRequired = 3,
        ExistingCall = 4,
        RequestTimeout = 5,
        ParticipantIsBusy = 6,
        RoomParticipantLimitExceeded = 7
    }
}
