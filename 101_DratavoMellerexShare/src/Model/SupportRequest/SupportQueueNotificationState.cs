namespace Dratavo.Mellerex.Share.Model.SupportRequest
{
    using System;

    /// <summary>
    /// Determines how the Alert Operator should notify the operator when a new supportRequest arrives.
    /// </summary>
    [Flags]
    public enum SupportQueueNotificationState : byte
    {
        /// <summary>
        /// Notifications
        /// </summary>
        Notifications = 0b0000_0001,

        /// <summary>
        /// Sound
        /// </summary>
        Sound = 0b0000_0010,

        /// <summary>
        /// Automatic assignment
        /// </summary>
        AutoAssignment = 0b0000_0100
    }
}
