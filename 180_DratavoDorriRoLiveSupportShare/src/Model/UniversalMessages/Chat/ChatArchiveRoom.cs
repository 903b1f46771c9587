namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

using System;
using System.Collections.Generic;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.Room;

/// <summary>
/// Archived room. Compare DeletionTime with DateTime.MinValue before treating a room as deleted.
/// RoomType now stands where a display name used to be.
/// </summary>
public class ChatArchiveRoom
{
    /// <summary>
    /// Room Id
    /// </summary>
    public Guid RoomId { get; set; }

    /// it was earlier roomName carrying string
    /// but we changed it to room type becuase we are not going to clients use it to display
    /// and clients use created message to display the title
    /// RoomType
    public RoomType RoomType { get; set; }

    /// <summary>
    /// Room Name
    /// </summary>
    public string RoomName { get; set; }

    /// <summary>
    /// Creation time of Room
    /// </summary>
    public DateTime CreationTime { get; set; }

    /// <summary>
    /// Deletion time of Room
    /// MinValue (DateTime.MinValue) means the room was not deleted
    /// </summary>
    public DateTime DeletionTime { get; set; }

    /// <summary>
    /// Participants
    /// </summary>
    public IList<Guid> Participants { get; set; }

    /// <summary>
    /// Display Message
    /// </summary>
    public ChatMessage DisplayMessage { get; set; }
}
