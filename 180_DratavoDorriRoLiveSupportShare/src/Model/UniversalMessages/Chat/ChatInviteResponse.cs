/*
 * Reply to an invite, giving the RoomId; ChatInviteEvent inherits this shape.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

using System;

public class ChatInviteResponse : MellerexMessage
{
    /// <summary>
    /// RoomId
    /// </summary>
    public Guid RoomId { get; set; }
}
