/*
 * Result values returned by IRoomDataProvider.OnRemovingParticipants.
 */
namespace Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Extensions
{
    public enum ParticipantRemovalCheckStatus
    {
        None,
        OwnerRemoval,
        LackOfParticipants
    }
}
