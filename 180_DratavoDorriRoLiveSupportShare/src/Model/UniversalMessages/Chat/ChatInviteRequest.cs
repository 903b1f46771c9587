namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

using System;

/// <summary>
/// Constraints default to both flags false, so an invite that omits them sets no caller-only
/// limits.
/// </summary>
public class ChatInviteRequest : MellerexMessage
{
    /// <summary>
    /// User Ids
    /// </summary>
    public Guid[] UserIds { get; set; } = null!;

    /// <summary>
    /// Room Id
    /// </summary>
    public Guid RoomId { get; set; }

    /// <summary>
    /// true if the caller must be inlcuded
    /// </summary>
    public bool AddCaller { get; set; }

    /// <summary>
    /// Room Constraints
    /// </summary>
    public RoomConstraints Constraints { get; set; } = new ()
    {
        OnlyAllowCallerClose = false,
        OnlyAllowCallerInvite = false
    };
}
