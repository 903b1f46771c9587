using System;

namespace Dratavo.Mellerex.CallService.Implementation.DataAccess.Extensions
{
    /// <summary>
    /// Levels of call participant status.
    /// </summary>
    [Flags]
    public enum CallParticipantStatus : long
    {
        /// <summary>
        /// The call participant has not statuses.
        /// </summary>
        None = 0,

        /// <summary>
        /// The call participant is recording the call.
        /// </summary>
        ClientRecording = 1 << 0,

        /// <summary>
        /// The call participant is on hold.
        /// </summary>
        OnHold = 1 << 1,
    }
}
