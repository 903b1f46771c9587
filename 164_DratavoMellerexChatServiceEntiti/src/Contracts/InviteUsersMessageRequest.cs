/*
 * Names a room, the users to invite and whether to add the caller.
 */
using Dratavo.Mellerex.Share.Model.UniversalMessages.Chat;

namespace Dratavo.Mellerex.ChatService.Entities.Contracts;

public class InviteUsersMessageRequest
{
    public Guid[]? UserIds { get; set; }

    public Guid RoomId { get; set; }

    public bool AddCaller { get; set; }

    /// <summary>
    /// When no constraints are sent, both caller-only restrictions default to false.
    /// </summary>
    public RoomConstraints Constraints { get; set; } = new()
    {
        OnlyAllowCallerClose = false,
        OnlyAllowCallerInvite = false
    };
}
