/*
 * Request payload that identifies a call only by its room id.
 */
using System;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Call
{
    public class CallGetByRoomIdRequestMessage : MellerexMessage
    {
        public Guid RoomId { get; set; }
    }
}
