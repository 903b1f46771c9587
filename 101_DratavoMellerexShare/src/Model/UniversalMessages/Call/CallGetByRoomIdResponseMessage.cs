/*
 * Response payload describing the call found for a room: its times, type, status and participants,
 * added to the CallMessage base fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Dratavo.Mellerex.Share.Model.Entities;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call.Shared;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Call
{
    public class CallGetByRoomIdResponseMessage : CallMessage
    {
        public Guid RoomId { get; set; }
        public long StartTime { get; set; }
        /// <summary>
        /// Nullable, so it can be absent while StartTime always has a value.
        /// </summary>
        public long? CallEstablishedTime { get; set; }
        public CallType CallType { get; set; }
        public CallStatus CallStatus { get; set; }
        public IEnumerable<CallUser> Participants { get; set; }

    }
}
