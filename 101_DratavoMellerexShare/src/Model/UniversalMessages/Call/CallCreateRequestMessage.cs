using System;
using System.ComponentModel.DataAnnotations;
using Dratavo.Mellerex.Share.Model.Entities;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Call
{
    public class CallCreateRequestMessage : MellerexMessage
    {
        /// <summary>
        /// The room id to create the call if user is not within a call.
        /// If the user is already in a call, the active call id takes precedence.
        /// </summary>
        public Guid? RoomId { get; set; }

        [Required]
        [EnumDataType(typeof(CallType))]
        public CallType CallType { get; set; }
    }
}
