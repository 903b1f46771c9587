using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call.Shared;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Call
{
    public class CallJoinResponseMessage : CallMessage
    {
        public Guid RoomId { get; set; }
        /// <summary>
        /// This is also the time at which the call was first created. DO NOT reset this.
        /// </summary>
        public long StartTime { get; set; }
        public long JoinTime { get; set; }
        public long? CallEstablishedTime { get; set; }
        public CallMode CallMode { get; set; }

        public IEnumerable<CallUser> Participants { get; set; }

        public List<IceServerSettingContract> IceServers { get; set; }
    }
}
