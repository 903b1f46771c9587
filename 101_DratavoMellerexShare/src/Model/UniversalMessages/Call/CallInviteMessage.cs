using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.Share.Model.Entities;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call.Shared;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Call
{
    public class CallInviteMessage : CallMessage
    {
        public IEnumerable<MessageEndPoint> ConnectedUsers { get; set; }
        public bool? Accepted { get; set; }
        public string InvitationMessage { get; set; }

        /// <summary>
        /// Request to silently call the user directly without the confirmation dialog or using Firebase Cloud Messaging.
        /// </summary>
        public bool SilentInvite { get; set; }

        [Required]
        [EnumDataType(typeof(CallType))]
        public CallType CallType { get; set; }

        [EnumDataType(typeof(CallMode))]
        public CallMode? CallMode { get; set; }

        public Guid? RoomId { get; set; }

        public List<IceServerSettingContract> IceServers { get; set; }

        /// <summary>
        /// Sent by agent to dorriro when the session has been ended for some reason.
        /// </summary>
        public CallInviteRejectReason? RejectReason { get; set; }
    }
}
