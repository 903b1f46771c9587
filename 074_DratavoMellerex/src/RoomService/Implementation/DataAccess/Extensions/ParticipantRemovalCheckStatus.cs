namespace Dratavo.Mellerex.RoomService.Implementation.DataAccess.Extensions;
/// <summary>
/// Gives out possible outcomes of the validation that is performed when removing participants.
/// </summary>
public enum ParticipantRemovalCheckStatus
{
    /// <summary>
    /// User removal can continue without conditions.
    /// </summary>
    None,

    /// <summary>
    /// Room owner leaving the room.
    /// </summary>
    OwnerRemoval,

    /// <summary>
    /// After removing the users, the lack of enough participants will cause the room to become empty.
    /// </summary>
    LackOfParticipants
}
