/*
 * Error payload for a call that already exists, carrying that call's id, room, participant list,
 * type and mode.
 */
using System;
using System.Collections.Generic;

using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.Share.Model.Entities;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call;

namespace Dratavo.Mellerex.Share.Exceptions.UnifiedMessages.Call
{
    public class ExistingCallException : ExceptionMessage
    {
        /// <summary>
        /// Always sets the ExistingCall code; only the details text differs between instances.
        /// </summary>
        public ExistingCallException(string details)
            : base(details, ErrorCode.ExistingCall)
        {
        }

        public Guid CallId { get; set; }
        public Guid RoomId { get; set; }
        public IEnumerable<CallParticipantStatus> Participants { get; set; }
        public CallType CallType { get; set; }
        public CallMode CallMode { get; set; }
    }
}
