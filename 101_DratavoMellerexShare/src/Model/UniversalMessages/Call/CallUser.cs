/*
 * A user in a call: server, connection id, hold and recording flags, join time and media state, on
 * top of the user entity fields.
 */
using System;

using Dratavo.Mellerex.Share.Model.Users;
using Dratavo.Mellerex.Share.Model.WebRtc;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Call
{
    public class CallUser : UserEntity
    {
        public string Server { get; set; }
        public Guid ConnectionId { get; set; }
        public bool OnHold { get; set; }
        public bool IsClientRecording { get; set; }
        public long JoinTime { get; set; }

        public CallParticipantMediaState MediaState { get; set; }

    }
}
