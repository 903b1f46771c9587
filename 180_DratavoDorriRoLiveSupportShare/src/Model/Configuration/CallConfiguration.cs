using System;
using Dratavo.DorriRo.LiveSupport.Share.Model.Entities;
using Dratavo.DorriRo.LiveSupport.Share.Model.Profiles;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;

/// <summary>
/// Contains config used when a room is created (Chat or Call) - App side
/// </summary>
public class CallConfiguration
{
    /// <summary>
    /// Blueprint for creating a call room, tied to one owner.
    /// </summary>
    public Guid RoomId { get; set; }
    public CallProfile Profile { get; set; }
    public Guid OwnerId { get; set; }

    // these two below are from the Profile configuration, but are injected at each room level to
    // act as a blueprint to create a call room. They can't be changed once set
    public CallType CallType => Profile.CallType;
    public CallMode CallMode { get; set; }
    public RoomContextLifetime RoomContextLifetime { get; set; }
}
