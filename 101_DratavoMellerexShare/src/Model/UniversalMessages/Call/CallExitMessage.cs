using System;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Call
{
    /// <summary>
    /// Request/Response message to force dorriro user to leave an active call.
    /// </summary>
    public class CallExitMessage : MellerexMessage
    {
        /// <summary>
        /// Used for Hookup, beacuse Idle sessions don't have callId
        /// </summary>
        public Guid RoomId { get; set; }
        public Guid CallId { get; set; }
    }
}
