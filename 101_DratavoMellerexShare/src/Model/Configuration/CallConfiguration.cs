/*
 * Setup values for a call in a room: profile, owner, mode and room context lifetime.
 */
using System;

using Dratavo.Mellerex.Share.Model.Entities;
using Dratavo.Mellerex.Share.Model.Profiles;

namespace Dratavo.Mellerex.Share.Model.Configuration
{
    public class CallConfiguration
    {
        public Guid RoomId { get; set; }
        public CallProfile Profile { get; set; }
        public Guid OwnerId { get; set; }
        /// <summary>
        /// Read from Profile rather than stored, so Profile must be set before reading it or a
        /// NullReferenceException follows.
        /// </summary>
        public CallType CallType => Profile.CallType;
        public CallMode CallMode { get; set; }
        public RoomContextLifetime RoomContextLifetime { get; set; }
    }
}
