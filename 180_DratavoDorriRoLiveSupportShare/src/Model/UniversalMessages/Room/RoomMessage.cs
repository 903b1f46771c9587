/*
 * Base for room messages: it adds only RoomId, which the derived room requests and events reuse.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;

using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.Shared;
using System;

public class RoomMessage : MellerexMessage
{
    /// <summary>
    /// Room Id
    /// </summary>
    public Guid RoomId { get; set; }
}
