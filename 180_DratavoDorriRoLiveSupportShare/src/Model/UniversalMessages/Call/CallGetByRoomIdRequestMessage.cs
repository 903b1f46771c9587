/*
 * Asks for the details of a call, looked up by its room id.
 */
using System;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call;

public class CallGetByRoomIdRequestMessage : MellerexMessage
{
    public Guid RoomId { get; set; }
}
