/*
 * Response payload for creating a call: beside the CallMessage base fields it gives the call type
 * and mode, the room id, each participant's status and the ICE server settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.Share.Model.Entities;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call.Shared;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Call
{
    public class CallCreateResponseMessage : CallMessage
    {
        /// <summary>
        /// EnumDataType makes attribute validation reject numbers that match no defined CallType
        /// member.
        /// </summary>
        [Required]
        [EnumDataType(typeof(CallType))]
        public CallType CallType { get; set; }

        public CallMode CallMode { get; set; }
        public Guid RoomId { get; set; }
        public IEnumerable<CallParticipantStatus> Participants { get; set; }

        public List<IceServerSettingContract> IceServers { get; set; }
    }
}
